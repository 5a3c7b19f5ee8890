/*
 * Returned by GetServisAraciOgrencileri for a route; the string YOLCULUK_ID is passed on to the
 * action record and position save, and OGRENCILER is indexed from 0.
 */
namespace Ixdetec.Server.DataClasses.OkulServisi
{
    public class COMPLEX_SERVISIN_OGRENCILERI
    {
        public string YOLCULUK_ID { get; set; }
        public string YOLCULUK_DURUMU { get; set; }
        public int EV_OKUL { get; set; }
        public int SERVIS_ARACI_ID { get; set; }
        public int GUZERGAH_ID { get; set; }
        public CUSTOM_SERVISIN_OGRENCILERI[] OGRENCILER { get; set; }
    }
}
