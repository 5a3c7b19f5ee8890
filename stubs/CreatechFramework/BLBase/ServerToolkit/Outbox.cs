// Stand-in for the outside message services (mail, SMS panel, voice call, OneSignal push): each message that the
// stand-ins beside this file deliver is appended as one line (kind, address, text, tab-separated) to the outbox file,
// named by the setting CREATECH_OUTBOX (default: createch-outbox.txt in the temp folder).
using System;
using System.IO;
using System.Threading;

namespace CreatechFramework.BLBase.ServerToolkit
{
    public static class Outbox
    {
        private static readonly object kilit = new object();
        private static int bekleyen;

        public static string Dosya
        {
            get { return Environment.GetEnvironmentVariable("CREATECH_OUTBOX") ?? Path.Combine(Path.GetTempPath(), "createch-outbox.txt"); }
        }

        /// <summary>
        /// Kendi iş parçacığında gönderilecek mesajların hepsi gönderilene kadar bekler
        /// </summary>
        public static void Bekle()
        {
            SpinWait.SpinUntil(() => Volatile.Read(ref bekleyen) == 0);
        }

        internal static void Hazirla()
        {
            Interlocked.Increment(ref bekleyen);
        }

        /// <summary>
        /// Hazirla ile beklenen mesajı gönderir
        /// </summary>
        internal static void Gonder(string tur, string adres, string metin)
        {
            try
            {
                Yaz(tur, adres, metin);
            }
            finally
            {
                Interlocked.Decrement(ref bekleyen);
            }
        }

        /// <summary>
        /// Adresi olmayan mesaj gönderilmez
        /// </summary>
        internal static bool Yaz(string tur, string adres, string metin)
        {
            if (String.IsNullOrEmpty(adres))
            {
                return false;
            }
            lock (kilit)
            {
                File.AppendAllText(Dosya, tur + "\t" + adres + "\t" + metin + Environment.NewLine);
            }
            return true;
        }
    }
}
