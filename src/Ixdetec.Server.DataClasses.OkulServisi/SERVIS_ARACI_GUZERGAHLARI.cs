/*
 * Links a bus to a route; the test fixture adds one such row for its bus.
 */
namespace Ixdetec.Server.DataClasses.OkulServisi
{
    public class SERVIS_ARACI_GUZERGAHLARI
    {
        public int ID { get; set; }
        public int SERVIS_ARAC_ID { get; set; }
        public int GUZERGAH_ID { get; set; }
    }
}
