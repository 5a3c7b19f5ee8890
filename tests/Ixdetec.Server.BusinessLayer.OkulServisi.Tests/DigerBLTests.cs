/*
 * Tests the other BL classes on the shared fixture: GuzergahBL saving and listing routes, TabletBL
 * finding a tablet with its bus's routes, and ServisHostesBL listing a hostess's boardings.
 */
using System.Linq;
using CreatechFramework.CommonClasses;
using Ixdetec.Server.DataClasses.OkulServisi;
using Xunit;

namespace Ixdetec.Server.BusinessLayer.OkulServisi.Tests
{
    public class DigerBLTests : OkulServisiTest
    {
        [Fact]
        public void SaveGuzergah_adds_and_updates_a_route_and_GetGuzergahlar_lists_it()
        {
            GuzergahBL guzergahBL = new GuzergahBL(Oturum);
            // ID is 0 here, so the first save adds a route and fills in its ID; saving the same
            // object again must change that row rather than add one.
            GUZERGAH guzergah = guzergahBL.SaveGuzergah(new GUZERGAH { ADI = "Yeni", LS_FIRMA_ID = Oturum.LS_FIRMA_ID });
            guzergah.ADI = "Moda";
            guzergahBL.SaveGuzergah(guzergah);

            Assert.Equal("Moda", guzergahBL.GetGuzergahlar().Single(x => x.ID == guzergah.ID).ADI);
        }

        [Fact]
        public void GetTabletSabitler_finds_the_tablet_by_device_id_with_its_bus_routes()
        {
            // The trip Guid only serves as a unique device id; the expected route comes from the
            // bus link the fixture made.
            Ekle("TABLET_SABITLER", new { CIHAZ_ID = Yolculuk, SERVIS_ARACI_ID = Arac, LS_FIRMA_ID = Oturum.LS_FIRMA_ID });
            TabletBL tabletBL = new TabletBL(Oturum);

            TABLET_SABITLER tablet = tabletBL.GetTabletSabitler(Yolculuk);

            Assert.Equal(Arac, tablet.SERVIS_ARACI_ID);
            Assert.Equal(Guzergah, Assert.Single(tablet.GUZERGAHLAR).GUZERGAH_ID);
            Assert.Null(tabletBL.GetTabletSabitler("yok"));
        }

        [Fact]
        public void GetHostesYolculukKontrol_lists_the_hostess_boardings()
        {
            Eylem(Ogrenci1, "BINDI", 1, 40.99, 29.03);
            Eylem(Ogrenci2, "BINDI", 1, 40.995, 29.04);
            // Zeynep then gets off with no location, yet both boardings are still expected, each
            // with EYLEM BINDI.
            Eylem(Ogrenci2, "INDI", 1);

            OGRENCI_SERVIS_EYLEM[] binenler = new ServisHostesBL(Oturum).GetHostesYolculukKontrol(Hostes);

            Assert.Equal(new int?[] { Ogrenci1, Ogrenci2 }, binenler.Select(x => x.OGRENCI_ID).OrderBy(x => x));
            Assert.All(binenler, x => Assert.Equal("BINDI", x.EYLEM));
        }
    }
}
