/*
 * A notification logged for a trip under YOLCULUK_ID. Rows that come from a parent's settings
 * carry the event and channel setting ids, while the tests expect AYAR_ID -1 or 0 on rows that
 * come from a student's own flags.
 */
using System;

namespace Ixdetec.Server.DataClasses.OkulServisi
{
    public class VELI_BILDIRIM
    {
        public int ID { get; set; }
        public int VELI_ID { get; set; }
        public int OGRENCI_ID { get; set; }
        public string YOLCULUK_ID { get; set; }
        public int AYAR_ID { get; set; }
        public int AYARLAR_BILDIRIM_ID { get; set; }
        public string MESAJ { get; set; }
        public DateTime? TARIH { get; set; }
        public int SONUC { get; set; }
        public DateTime? IPTAL_TARIHI { get; set; }
        public int LS_FIRMA_ID { get; set; }
    }
}
