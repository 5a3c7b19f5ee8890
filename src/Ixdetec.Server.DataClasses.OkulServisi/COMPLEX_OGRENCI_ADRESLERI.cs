/*
 * Address entry listed under CUSTOM_SERVISIN_OGRENCILERI.ADRESLER; ENLEM and BOYLAM are nullable
 * and print as empty text when unset.
 */
namespace Ixdetec.Server.DataClasses.OkulServisi
{
    public class COMPLEX_OGRENCI_ADRESLERI
    {
        public int ADRES_ID { get; set; }
        public string ADRES_ADI { get; set; }
        public double? ENLEM { get; set; }
        public double? BOYLAM { get; set; }
        public int BILDIRIM { get; set; }
        public int MESAFE { get; set; }
    }
}
