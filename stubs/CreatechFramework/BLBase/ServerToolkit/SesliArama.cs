// Stand-in for the voice-call service: the call's message goes to the outbox file (see Outbox.cs).
namespace CreatechFramework.BLBase.ServerToolkit
{
    public class SesliArama
    {
        public string msj;
        public string number;

        public SesliArama()
        {
            Outbox.Hazirla();
        }

        public void sesliAra()
        {
            Outbox.Gonder("SESLI", number, msj);
        }
    }
}
