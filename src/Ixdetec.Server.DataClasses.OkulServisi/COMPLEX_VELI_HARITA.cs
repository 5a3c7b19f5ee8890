/*
 * Map point returned by GetVeliHarita; Program treats SERVIS_ARACI_ID 0 as not a vehicle and then
 * ignores OGRENCILER.
 */
namespace Ixdetec.Server.DataClasses.OkulServisi
{
    public class COMPLEX_VELI_HARITA
    {
        public int SERVIS_ARACI_ID { get; set; }
        public string ADI { get; set; }
        public double ENLEM { get; set; }
        public double BOYLAM { get; set; }
        public int TOPLU { get; set; }
        public string[] OGRENCILER { get; set; }
    }
}
