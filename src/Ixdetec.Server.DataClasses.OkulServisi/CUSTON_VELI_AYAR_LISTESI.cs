/*
 * Pairs a setting's id and name with one parent's value for that setting.
 */
namespace Ixdetec.Server.DataClasses.OkulServisi
{
    public class CUSTON_VELI_AYAR_LISTESI
    {
        public int AYARLAR_ID { get; set; }
        public string ADI { get; set; }
        public int DEGER { get; set; }
    }
}
