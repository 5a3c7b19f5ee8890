/*
 * One student of a journey; OGRENCI_ID is copied into the nullable
 * OGRENCI_SERVIS_EYLEM.OGRENCI_ID, and ADRESLER holds its address entries.
 */
namespace Ixdetec.Server.DataClasses.OkulServisi
{
    public class CUSTOM_SERVISIN_OGRENCILERI
    {
        public int OGRENCI_ID { get; set; }
        public string OGRENCI { get; set; }
        public string EYLEM { get; set; }
        public int EV_OKUL { get; set; }
        public int MESAFE { get; set; }
        public int EV { get; set; }
        public int OKUL { get; set; }
        public COMPLEX_OGRENCI_ADRESLERI[] ADRESLER { get; set; }
    }
}
