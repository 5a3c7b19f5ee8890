/*
 * Holds ID, ISIM, EYLEM and a nullable EV_OKUL, with properties only.
 */
namespace Ixdetec.Server.DataClasses.OkulServisi
{
    public class COMPLEX_OGRECILER
    {
        public int ID { get; set; }
        public string ISIM { get; set; }
        public string EYLEM { get; set; }
        public int? EV_OKUL { get; set; }
    }
}
