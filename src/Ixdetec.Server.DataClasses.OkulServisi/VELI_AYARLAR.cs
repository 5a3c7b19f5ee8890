/*
 * One parent's value for one setting; the tests add DEGER 1 rows for an event setting and for
 * BILDIRIM SMS to get an SMS sent to the parent.
 */
namespace Ixdetec.Server.DataClasses.OkulServisi
{
    public class VELI_AYARLAR
    {
        public int ID { get; set; }
        public int VELI_ID { get; set; }
        public int AYARLAR_ID { get; set; }
        public int DEGER { get; set; }
        public int LS_FIRMA_ID { get; set; }
        public string AYARLAR_ID_REF_ADI { get; set; }
    }
}
