/*
 * Pairs a student's name and address text with a student-stop link id and a notification id.
 */
namespace Ixdetec.Server.DataClasses.OkulServisi
{
    public class COMPLEX_VELI_ADRESLER
    {
        public int OGRENCI_OKUL_VARISLAR_ID { get; set; }
        public string OGRENCI { get; set; }
        public string ADRES { get; set; }
        public int BILDIRIM_ID { get; set; }
    }
}
