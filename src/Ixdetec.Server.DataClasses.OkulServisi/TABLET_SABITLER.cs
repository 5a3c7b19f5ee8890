/*
 * Returned by GetTabletSabitler; Program reads SERVIS_ARACI_ID and requires GUZERGAHLAR to be
 * non-empty.
 */
namespace Ixdetec.Server.DataClasses.OkulServisi
{
    public class TABLET_SABITLER
    {
        public int ID { get; set; }
        public string CIHAZ_ID { get; set; }
        public int SERVIS_ARACI_ID { get; set; }
        public int LS_FIRMA_ID { get; set; }
        public SERVIS_ARACI_GUZERGAHLARI[] GUZERGAHLAR { get; set; }
    }
}
