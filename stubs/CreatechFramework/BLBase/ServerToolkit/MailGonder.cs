// Stand-in for the maker's mail sender: the mail goes to the outbox file (see Outbox.cs).
using System;

namespace CreatechFramework.BLBase.ServerToolkit
{
    public class MailGonder
    {
        public string msj;
        public string konu;
        public string[] mailAdres;
        public string fileName;

        public MailGonder()
        {
            Outbox.Hazirla();
        }

        public void mailGonder()
        {
            Outbox.Gonder("MAIL", String.Join(",", mailAdres), konu + ": " + msj);
        }
    }
}
