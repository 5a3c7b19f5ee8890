/*
 * A route with its name and company; the tests save it, rename it and list it.
 */
namespace Ixdetec.Server.DataClasses.OkulServisi
{
    public class GUZERGAH
    {
        public int ID { get; set; }
        public string ADI { get; set; }
        public int LS_FIRMA_ID { get; set; }
    }
}
