/*
 * Named setting whose ID the tests look up by its ADI.
 */
namespace Ixdetec.Server.DataClasses.OkulServisi
{
    public class AYARLAR
    {
        public int ID { get; set; }
        public string ADI { get; set; }
    }
}
