/*
 * Action record sent to SaveOgrenciServisEylem and returned in arrays by GetHostesYolculukKontrol.
 * Program fills the journey, student, vehicle, route, EYLEM, EV_OKUL, coordinates, ISLEM_TARIHI
 * and firm fields. It leaves ID, OKUL_VARISLAR_ID, ISLEM and IPTAL_TARIHI at their defaults.
 */
using System;

namespace Ixdetec.Server.DataClasses.OkulServisi
{
    public class OGRENCI_SERVIS_EYLEM
    {
        public int ID { get; set; }
        public string YOLCULUK_ID { get; set; }
        public int? OGRENCI_ID { get; set; }
        public int? HOSTES_ID { get; set; }
        public int? SERVIS_ARACI_ID { get; set; }
        public int? GUZERGAH_ID { get; set; }
        public string EYLEM { get; set; }
        public int EV_OKUL { get; set; }
        public double ENLEM { get; set; }
        public double BOYLAM { get; set; }
        public int OKUL_VARISLAR_ID { get; set; }
        public int? ISLEM { get; set; }
        public DateTime? ISLEM_TARIHI { get; set; }
        public DateTime? IPTAL_TARIHI { get; set; }
        public int LS_FIRMA_ID { get; set; }
    }
}
