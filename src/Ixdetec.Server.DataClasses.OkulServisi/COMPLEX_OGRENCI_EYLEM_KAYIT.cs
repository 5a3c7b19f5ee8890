/*
 * Result of SaveOgrenciServisEylem as four flags and a MSJ string; Program prints only ADRES and
 * KAYIT.
 */
namespace Ixdetec.Server.DataClasses.OkulServisi
{
    public class COMPLEX_OGRENCI_EYLEM_KAYIT
    {
        public bool ADRES { get; set; }
        public bool KAYIT { get; set; }
        public bool SERVIS_TAMAM { get; set; }
        public bool HATA { get; set; }
        public string MSJ { get; set; }
    }
}
