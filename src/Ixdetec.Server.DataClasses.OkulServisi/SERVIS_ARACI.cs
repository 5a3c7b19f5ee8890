/*
 * Vehicle row with PLAKA, a last ENLEM, BOYLAM and TARIH, a nullable EV_OKUL and a string
 * YOLCULUK_ID. These match the arguments Program passes to SaveServisAraciKonum.
 */
using System;

namespace Ixdetec.Server.DataClasses.OkulServisi
{
    public class SERVIS_ARACI
    {
        public int ID { get; set; }
        public string PLAKA { get; set; }
        public double ENLEM { get; set; }
        public double BOYLAM { get; set; }
        public DateTime? TARIH { get; set; }
        public int? EV_OKUL { get; set; }
        public string YOLCULUK_ID { get; set; }
        public DateTime? IPTAL_TARIHI { get; set; }
        public int LS_FIRMA_ID { get; set; }
    }
}
