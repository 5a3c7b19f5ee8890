// Stand-in for the SMS panel: the SMS goes to the outbox file (see Outbox.cs).
namespace CreatechFramework.BLBase.ServerToolkit
{
    public class MesajPaneli
    {
        public string msj;
        public string number1;

        public MesajPaneli()
        {
            Outbox.Hazirla();
        }

        public void smsGonder()
        {
            Outbox.Gonder("SMS", number1, msj);
        }
    }
}
