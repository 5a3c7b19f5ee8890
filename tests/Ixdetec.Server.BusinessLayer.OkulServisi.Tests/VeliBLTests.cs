/*
 * Tests VeliBL's parent-facing operations against the OkulServisiTest fixture, which supplies the
 * session (Oturum), the parent (Veli), students, a bus, a route and a trip. Each test seeds rows
 * through fixture helpers such as Eylem, Ekle and Servis.SaveServisAraciKonum, then calls VeliBL.
 * It checks the returned objects or reads the database back with Deger queries. The assertions
 * rely on fixture values: Ogrenci1 is "Ali Yılmaz" with the stop "Ev Ali", Veli's stored password
 * is "eski", Hostes's is "hostes", and there are 11 settings.
 */
using System;
using System.IO;
using System.Linq;
using CreatechFramework.BLBase.ServerToolkit;
using CreatechFramework.CommonClasses;
using Ixdetec.Server.DataClasses.OkulServisi;
using Xunit;

namespace Ixdetec.Server.BusinessLayer.OkulServisi.Tests
{
    public class VeliBLTests : OkulServisiTest
    {
        private readonly VeliBL veliBL;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own VeliBL bound to
        /// the fixture session.
        /// </summary>
        public VeliBLTests()
        {
            veliBL = new VeliBL(Oturum);
        }

        [Fact]
        public void GetVeliOgrenciEylemListesi_lists_the_actions_of_the_parents_students()
        {
            // Ogrenci2 also gets an action, but Assert.Single below requires it to be left out, so
            // only students linked to Veli may appear.
            Eylem(Ogrenci1, "BINDI", 1, 40.99, 29.03);
            Eylem(Ogrenci2, "BINDI", 1, 40.995, 29.04);

            CUSTOM_VELI_OGRENCI_EYLEM eylem = Assert.Single(veliBL.GetVeliOgrenciEylemListesi(Veli));
            // EV_OKUL is nullable, so Value unwraps the 1 passed to Eylem.
            Assert.Equal((Ogrenci1, "Ali Yılmaz", "BINDI", 1), (eylem.OGRENCI_ID, eylem.OGRENCI, eylem.EYLEM, eylem.EV_OKUL.Value));
        }

        [Fact]
        public void GetAyarlar_lists_every_setting()
        {
            // The names are compared in ID order, so adding, removing or renumbering a setting
            // breaks this test and the count of 11 further down.
            Assert.Equal(new[] { "OKULA GIDIS SERVISE BINDI", "OKULA GIDIS SERVISTEN INDI", "OKULA GITMEDI", "EVE DONUS SERVISE BINDI", "EVE DONUS SERVISTEN INDI", "EVE GELMEDI",
                "EVE DONUS SERVIS YAKLASTI", "BILDIRIM MAIL", "BILDIRIM SMS", "BILDIRIM NOTIFICATION", "BILDIRIM SESLI ARAMA" }, veliBL.GetAyarlar().OrderBy(x => x.ID).Select(x => x.ADI));
        }

        [Fact]
        public void SaveVeliAyarlar_replaces_the_setting_and_both_lists_show_it()
        {
            // Saving the same parent and setting twice must leave a single row whose DEGER is 1,
            // so the second save replaces the first rather than inserting.
            Assert.True(veliBL.SaveVeliAyarlar(new VELI_AYARLAR { VELI_ID = Veli, AYARLAR_ID = Ayar("BILDIRIM SMS"), DEGER = 0 }));
            Assert.True(veliBL.SaveVeliAyarlar(new VELI_AYARLAR { VELI_ID = Veli, AYARLAR_ID = Ayar("BILDIRIM SMS"), DEGER = 1 }));

            VELI_AYARLAR ayar = Assert.Single(veliBL.GetVeliAyarlar(Veli));
            Assert.Equal(("BILDIRIM SMS", 1, Oturum.LS_FIRMA_ID), (ayar.AYARLAR_ID_REF_ADI, ayar.DEGER, ayar.LS_FIRMA_ID));
            // The custom list returns all 11 settings for the parent, and only the one that was
            // saved has DEGER 1.
            CUSTON_VELI_AYAR_LISTESI[] liste = veliBL.GetVeliAyarlarCustom(Veli);
            Assert.Equal(11, liste.Length);
            Assert.Equal(new[] { "BILDIRIM SMS" }, liste.Where(x => x.DEGER == 1).Select(x => x.ADI));
        }

        [Fact]
        public void SaveVeli_adds_then_updates_an_account_in_the_company()
        {
            // No ID is set, so the first save inserts and must fill veli.ID; the second save then
            // updates that same row, which Single below confirms.
            SERVIS_HOSTESI_VELI veli = new SERVIS_HOSTESI_VELI { ADI = "Ayşe Yılmaz" };
            Assert.True(veliBL.SaveVeli(veli));
            veli.ADI = "Ayşe Kaya";
            Assert.True(veliBL.SaveVeli(veli));

            SERVIS_HOSTESI_VELI okunan = veliBL.GetEntities<SERVIS_HOSTESI_VELI>("ID = @ID", new CreaParameter("ID", veli.ID)).Single();
            // LS_FIRMA_ID was never set on the object, so the save must take it from the session.
            Assert.Equal(("Ayşe Kaya", Oturum.LS_FIRMA_ID), (okunan.ADI, okunan.LS_FIRMA_ID));
        }

        [Fact]
        public void GetVeliHarita_shows_the_bus_while_it_carries_the_child_and_the_childs_stops()
        {
            Eylem(Ogrenci1, "BINDI", 1, 40.99, 29.03);
            // The bus reports a position near the boarding point while Ogrenci1 is on board.
            Servis.SaveServisAraciKonum(Arac, 40.991, 29.031, Guzergah, 1, Yolculuk);

            COMPLEX_VELI_HARITA[] harita = veliBL.GetVeliHarita(Veli);
            COMPLEX_VELI_HARITA servis = Assert.Single(harita, x => x.SERVIS_ARACI_ID == Arac);
            Assert.Equal((40.991, 29.031, 9), (servis.ENLEM, servis.BOYLAM, servis.TOPLU));
            Assert.Equal(new[] { "Ali Yılmaz" }, servis.OGRENCILER);
            // Length - 2 being 0 means the map holds exactly two entries: the bus and one stop
            // whose SERVIS_ARACI_ID is 0.
            Assert.Equal(("Ev Ali", 0), (Assert.Single(harita, x => x.SERVIS_ARACI_ID == 0).ADI, harita.Length - 2));

            // Once the student gets off, the bus must drop out of the map.
            Eylem(Ogrenci1, "INDI", 1);
            Assert.DoesNotContain(veliBL.GetVeliHarita(Veli), x => x.SERVIS_ARACI_ID == Arac);
        }

        [Fact]
        public void GetVeliAdresler_lists_the_childs_stops_and_SaveVeliAdreslerBildirimkayit_turns_one_off()
        {
            Eylem(Ogrenci1, "BINDI", 1, 40.99, 29.03);
            COMPLEX_VELI_ADRESLER adres = Assert.Single(veliBL.GetVeliAdresler(Veli));
            Assert.Equal(("Ali Yılmaz", "Ev Ali", 1), (adres.OGRENCI, adres.ADRES, adres.BILDIRIM_ID));

            // Passing 0 turns notifications off for that stop, and the reread shows BILDIRIM_ID as
            // 0.
            Assert.True(veliBL.SaveVeliAdreslerBildirimkayit(adres.OGRENCI_OKUL_VARISLAR_ID, 0));

            Assert.Equal(0, Assert.Single(veliBL.GetVeliAdresler(Veli)).BILDIRIM_ID);
        }

        [Fact]
        public void VeliUyelikIptali_cancels_the_users_membership()
        {
            Assert.True(veliBL.VeliUyelikIptali(Veli));

            Assert.NotNull(Deger<DateTime?>("SELECT IPTAL_TARIHI FROM LS_KULLANICI WHERE ID = @ID", new CreaParameter("ID", Veli)));
        }

        [Fact]
        public void GetSifremiUnuttum_sets_a_new_password_and_counts_the_requests()
        {
            // A SERVIS_HOSTESI_VELI row for the parent in the session's company is needed for the
            // reset to succeed; the next test shows the error without it.
            Ekle("SERVIS_HOSTESI_VELI", new { ID = Veli, ADI = "Veli", LS_FIRMA_ID = Oturum.LS_FIRMA_ID });

            Assert.Equal("Şifreniz kayıtlı telefonunuza gönderilmiştir 1", veliBL.GetSifremiUnuttum());
            // A second request raises the counter to 2.
            veliBL.GetSifremiUnuttum();

            CreaParameter id = new CreaParameter("ID", Veli);
            Assert.Equal(2, Deger<int>("SELECT SIFREMI_UNUTTUM_SAYI FROM LS_KULLANICI WHERE ID = @ID", id));
            Assert.NotNull(Deger<DateTime?>("SELECT SIFREMI_UNUTTUM_SON_TARIH FROM LS_KULLANICI WHERE ID = @ID", id));
            string sifre = Deger<string>("SELECT SIFRE FROM LS_KULLANICI WHERE ID = @ID", id);
            // The new password is numeric, between 1 and 9999.
            Assert.InRange(int.Parse(sifre), 1, 9999);
            // The SMS is written to the outbox file as a tab-separated line: channel, phone
            // number, message holding the new password.
            Assert.Contains("SMS\t0555" + Oturum.LS_FIRMA_ID + "\tIxdetec Servis Takip Sistemi yeni şifreniz: " + sifre, File.ReadAllLines(Outbox.Dosya));
        }

        [Fact]
        public void GetSifremiUnuttum_without_an_account_in_the_company_or_a_phone_changes_nothing()
        {
            Assert.Equal("Hata oluştu lütfen tekrar deneyiniz. 3", veliBL.GetSifremiUnuttum());
            Ekle("SERVIS_HOSTESI_VELI", new { ID = Hostes, ADI = "Hostes", LS_FIRMA_ID = Oturum.LS_FIRMA_ID });
            // Hostes has a row in the company but, going by the test name, no phone, so the reset
            // fails with the same error.
            Assert.Equal("Hata oluştu lütfen tekrar deneyiniz. 3", new VeliBL(new LsSession { LS_FIRMA_ID = Oturum.LS_FIRMA_ID, KULLANICI_ID = Hostes }).GetSifremiUnuttum());

            Assert.Equal("eski", Deger<string>("SELECT SIFRE FROM LS_KULLANICI WHERE ID = @ID", new CreaParameter("ID", Veli)));
            Assert.Equal("hostes", Deger<string>("SELECT SIFRE FROM LS_KULLANICI WHERE ID = @ID", new CreaParameter("ID", Hostes)));
        }

        [Fact]
        public void GetSifreDegistir_changes_the_password()
        {
            Assert.Equal("OK", veliBL.GetSifreDegistir("eski", "yeni1"));

            Assert.Equal("yeni1", Deger<string>("SELECT SIFRE FROM LS_KULLANICI WHERE ID = @ID", new CreaParameter("ID", Veli)));
        }

        [Fact]
        public void GetSifreDegistir_refuses_a_wrong_old_password_and_a_short_new_one()
        {
            Assert.Equal("Eski şifrenizi hatalı girdiniz.", veliBL.GetSifreDegistir("yanlis", "yeni1"));
            // "abc" has three characters and is refused; the rule asks for at least four.
            Assert.Equal("Yeni şifreniz en az dört karekter olmalıdır.", veliBL.GetSifreDegistir("eski", "abc"));

            // Neither refused call may change the stored password.
            Assert.Equal("eski", Deger<string>("SELECT SIFRE FROM LS_KULLANICI WHERE ID = @ID", new CreaParameter("ID", Veli)));
        }
    }
}
