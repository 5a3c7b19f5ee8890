using System;
using System.IO;
using System.Linq;
using CreatechFramework.BLBase.ServerToolkit;
using CreatechFramework.CommonClasses;
using Ixdetec.Server.DataClasses.OkulServisi;
using Xunit;

namespace Ixdetec.Server.BusinessLayer.OkulServisi.Tests
{
    public class ServisAraciBLTests : OkulServisiTest
    {
        [Fact]
        public void GetServisAraclari_lists_the_bus()
        {
            // The fixture's plate is "34 T " followed by the company id, so this finds the test's
            // own bus among the listed ones.
            Assert.Contains(Servis.GetServisAraclari(), x => x.ID == Arac && x.PLAKA.StartsWith("34 T "));
        }

        [Fact]
        public void GetServisAraciOgrencileri_starts_a_new_trip_with_the_students_and_their_home_stops()
        {
            // No action exists yet on the route, so a new trip is expected: state YENI, EV_OKUL -1
            // and a freshly made Guid as the trip id.
            COMPLEX_SERVISIN_OGRENCILERI yolculuk = Servis.GetServisAraciOgrencileri(Guzergah);

            Assert.Equal("YENI", yolculuk.YOLCULUK_DURUMU);
            Assert.Equal(-1, yolculuk.EV_OKUL);
            Assert.True(Guid.TryParse(yolculuk.YOLCULUK_ID, out _));
            // Students are expected in name order as ADI and SOYADI joined by a space.
            Assert.Equal(new[] { "Ali Yılmaz", "Zeynep Kaya" }, yolculuk.OGRENCILER.Select(x => x.OGRENCI));
            CUSTOM_SERVISIN_OGRENCILERI ali = yolculuk.OGRENCILER[0];
            Assert.Equal(Ogrenci1, ali.OGRENCI_ID);
            Assert.Null(ali.EYLEM);
            Assert.Equal(-1, ali.EV_OKUL);
            // Ali has only his own home stop; the school stop, whose OGRENCI_ID is 0, is not among
            // his addresses.
            COMPLEX_OGRENCI_ADRESLERI adres = Assert.Single(ali.ADRESLER);
            Assert.Equal((Ev1, "Ev Ali", 40.99, 29.03), (adres.ADRES_ID, adres.ADRES_ADI, adres.ENLEM.Value, adres.BOYLAM.Value));
        }

        [Fact]
        public void GetServisAraciOgrencileri_goes_on_with_a_running_trip()
        {
            // One boarding on this trip with EV_OKUL 1 turns the route's trip into a running one:
            // state ESKI, the fixture's trip id and direction 1. Zeynep, with no action, still has
            // a null EYLEM.
            Eylem(Ogrenci1, "BINDI", 1, 40.99, 29.03);

            COMPLEX_SERVISIN_OGRENCILERI yolculuk = Servis.GetServisAraciOgrencileri(Guzergah);

            Assert.Equal(("ESKI", Yolculuk, 1), (yolculuk.YOLCULUK_DURUMU, yolculuk.YOLCULUK_ID, yolculuk.EV_OKUL));
            Assert.Equal(("BINDI", 1), (yolculuk.OGRENCILER[0].EYLEM, yolculuk.OGRENCILER[0].EV_OKUL));
            Assert.Null(yolculuk.OGRENCILER[1].EYLEM);
        }

        [Fact]
        public void SaveOgrenciServisEylem_records_boarding_at_the_home_stop()
        {
            // The point 40.9905, 29.03 lies near Ev1, so the action is matched to that stop and
            // saved; SERVIS_TAMAM stays false while Zeynep has no action.
            COMPLEX_OGRENCI_EYLEM_KAYIT kayit = Eylem(Ogrenci1, "BINDI", 1, 40.99, 29.03);

            Assert.True(kayit.ADRES && kayit.KAYIT);
            Assert.False(kayit.SERVIS_TAMAM);
            OGRENCI_SERVIS_EYLEM eylem = Assert.Single(Eylemler());
            Assert.Equal((Ogrenci1, "BINDI", Ev1), (eylem.OGRENCI_ID.Value, eylem.EYLEM, eylem.OKUL_VARISLAR_ID));
            // Besides the action, a row linking Ali to Ev1 is expected in OGRENCI_OKUL_VARISLAR.
            Assert.Single(Servis.GetEntities<OGRENCI_OKUL_VARISLAR>("OGRENCI_ID = @ID AND OKUL_VARISLAR_ID = @OV",
                new CreaParameter("ID", Ogrenci1), new CreaParameter("OV", Ev1)));
        }

        [Fact]
        public void SaveOgrenciServisEylem_finds_no_stop_1_km_away_and_saves_nothing()
        {
            // Recorded at 41.0005, 29.03, which is about 1.2 km from Ev1, 1.0 km from Ev2 and 2.3
            // km from the school stop, so no stop matches and no row is written.
            COMPLEX_OGRENCI_EYLEM_KAYIT kayit = Eylem(Ogrenci1, "BINDI", 1, 41.0, 29.03);

            Assert.False(kayit.ADRES);
            Assert.Equal("Adres bulunamadı...", kayit.MSJ);
            Assert.Empty(Eylemler());
        }

        [Fact]
        public void SaveOgrenciServisEylem_twice_undoes_the_action()
        {
            Eylem(Ogrenci1, "BINDI", 1, 40.99, 29.03);
            Eylem(Ogrenci2, "BINDI", 1, 40.995, 29.04);

            // Repeating Ali's BINDI removes his first one instead of adding a second, and still
            // reports ADRES and KAYIT; Zeynep's boarding is untouched.
            COMPLEX_OGRENCI_EYLEM_KAYIT kayit = Eylem(Ogrenci1, "BINDI", 1, 40.99, 29.03);

            Assert.True(kayit.ADRES && kayit.KAYIT);
            Assert.Equal(Ogrenci2, Assert.Single(Eylemler()).OGRENCI_ID);
        }

        [Fact]
        public void SaveOgrenciServisEylem_completes_the_trip_when_every_student_got_off_or_did_not_come()
        {
            // On a direction-0 trip, Ali boards at 40.9805, near the school stop, and then gets
            // off at home; neither action completes the trip while Zeynep has no action.
            Assert.False(Eylem(Ogrenci1, "BINDI", 0, 40.98, 29.025).SERVIS_TAMAM);
            Assert.False(Eylem(Ogrenci1, "INDI", 0, 40.99, 29.03).SERVIS_TAMAM);
            // Once Ali has got off, both of his rows are expected to carry ISLEM 1.
            Assert.All(Eylemler(), x => Assert.Equal(1, x.ISLEM));
            // GELMEDI needs no location here. With it, every student has got off or not come, so
            // SERVIS_TAMAM turns true.
            Assert.True(Eylem(Ogrenci2, "GELMEDI", 0).SERVIS_TAMAM);
        }

        [Fact]
        public void SaveOgrenciServisEylem_notifies_by_the_students_flag_and_by_the_parents_settings()
        {
            // Two paths are set up: Ali's own flag with a phone number on the student row, and the
            // parent's setting for the same event plus the SMS channel setting.
            Calistir("UPDATE OGRENCI SET OKULA_GIDIS_SERVISE_BILDI = 1, VELI_GSM = '05001112233' WHERE ID = @ID", new CreaParameter("ID", Ogrenci1));
            Ekle("VELI_AYARLAR", new { VELI_ID = Veli, AYARLAR_ID = Ayar("OKULA GIDIS SERVISE BINDI"), DEGER = 1 });
            Ekle("VELI_AYARLAR", new { VELI_ID = Veli, AYARLAR_ID = Ayar("BILDIRIM SMS"), DEGER = 1 });

            Eylem(Ogrenci1, "BINDI", 1, 40.99, 29.03);

            const string mesaj = "Ali Yılmaz Güvenli bir şekilde servise bindi, Okula gidiyor";
            // Two notification rows are expected in ID order. First comes the row from the
            // student's flag, with AYAR_ID -1. Then comes the row from the parent's settings,
            // carrying the event setting, the SMS setting and the parent id.
            Assert.Collection(Bildirimler(),
                x => Assert.Equal((-1, Ogrenci1, mesaj), (x.AYAR_ID, x.VELI_ID, x.MESAJ)),
                x => Assert.Equal((Ayar("OKULA GIDIS SERVISE BINDI"), Ayar("BILDIRIM SMS"), Veli, mesaj), (x.AYAR_ID, x.AYARLAR_BILDIRIM_ID, x.VELI_ID, x.MESAJ)));
            Outbox.Bekle();
            string[] giden = File.ReadAllLines(Outbox.Dosya);
            Assert.Contains("SMS\t05001112233\t" + mesaj, giden);
            // The parent's SMS goes to the GSM_NO that the fixture built from the company id.
            Assert.Contains("SMS\t0555" + Oturum.LS_FIRMA_ID + "\t" + mesaj, giden);
        }

        [Fact]
        public void SaveTopluVaris_gets_everyone_off_at_the_school_stop()
        {
            Eylem(Ogrenci1, "BINDI", 1, 40.99, 29.03);
            Eylem(Ogrenci2, "BINDI", 1, 40.995, 29.04);

            // The bus stands at 40.9802, 29.0251, about 24 m from the school stop at 40.98,
            // 29.025, and hataKontrol is 1.
            COMPLEX_OGRENCI_EYLEM_KAYIT kayit = Servis.SaveTopluVaris(Yolculuk, 40.9802, 29.0251, Guzergah, 1);

            Assert.True(kayit.ADRES && kayit.KAYIT && !kayit.HATA);
            // Each boarded student gets an INDI at the school stop with EV_OKUL 1, in ID order,
            // and every action of the trip ends with ISLEM 1.
            OGRENCI_SERVIS_EYLEM[] indi = Eylemler().Where(x => x.EYLEM == "INDI").ToArray();
            Assert.Equal(new int?[] { Ogrenci1, Ogrenci2 }, indi.Select(x => x.OGRENCI_ID));
            Assert.All(indi, x => Assert.Equal((Okul, 1), (x.OKUL_VARISLAR_ID, x.EV_OKUL)));
            Assert.All(Eylemler(), x => Assert.Equal(1, x.ISLEM));
        }

        [Fact]
        public void SaveTopluVaris_refuses_while_a_student_has_no_action_and_away_from_a_school_stop()
        {
            Eylem(Ogrenci1, "BINDI", 1, 40.99, 29.03);

            // With hataKontrol 1 near the school, Zeynep's missing action is expected to give HATA
            // and no KAYIT.
            COMPLEX_OGRENCI_EYLEM_KAYIT eksik = Servis.SaveTopluVaris(Yolculuk, 40.9802, 29.0251, Guzergah, 1);
            // With hataKontrol 0 at 40.9812, about 130 m north of the school stop, the expected
            // result is ADRES false, KAYIT true and no HATA.
            COMPLEX_OGRENCI_EYLEM_KAYIT uzak = Servis.SaveTopluVaris(Yolculuk, 40.9812, 29.0251, Guzergah, 0);

            Assert.True(eksik.HATA && !eksik.KAYIT);
            Assert.True(!uzak.ADRES && uzak.KAYIT && !uzak.HATA);
            // Neither call adds a row, so only Ali's boarding remains.
            Assert.Single(Eylemler());
        }

        [Fact]
        public void SaveServisAraciKonum_keeps_the_bus_location_unless_it_is_zero()
        {
            Assert.True(Servis.SaveServisAraciKonum(Arac, 40.99, 29.03, Guzergah, 1, Yolculuk));
            // A 0, 0 location still returns true but is expected to leave all four stored values
            // as they were, including the trip id, even though it passes a different one.
            Assert.True(Servis.SaveServisAraciKonum(Arac, 0, 0, Guzergah, 0, "baska"));

            SERVIS_ARACI arac = Servis.GetServisAraclari().Single(x => x.ID == Arac);
            Assert.Equal((40.99, 29.03, 1, Yolculuk), (arac.ENLEM, arac.BOYLAM, arac.EV_OKUL.Value, arac.YOLCULUK_ID));
            // TARIH is expected to have been set by the save.
            Assert.NotNull(arac.TARIH);
        }

        [Fact]
        public void SaveVarislarAdreslerKayit_makes_a_school_or_a_home_stop_by_EYLEM_and_EV_OKUL()
        {
            // Each tuple holds an action, a direction and the EV_OKUL expected on the saved stop.
            // The stop is stored as a school stop (1) for BINDI on direction 0 and for INDI on
            // direction 1, and as a home stop (0) otherwise.
            foreach ((string eylem, int evOkul, int kayitli) in new[] { ("BINDI", 0, 1), ("INDI", 0, 0), ("INDI", 1, 1), ("BINDI", 1, 0) })
            {
                // durak sets no LS_FIRMA_ID or TOPLU; the company is expected to come from the
                // session, and the save fills in durak.ID.
                OKUL_VARISLAR durak = new OKUL_VARISLAR { ADI = eylem + evOkul, ENLEM = 40.9, BOYLAM = 29.1, EYLEM = eylem, EV_OKUL = evOkul, OGRENCI_ID = Ogrenci1 };
                Assert.True(Servis.SaveVarislarAdreslerKayit(durak));

                OKUL_VARISLAR okunan = Servis.GetEntities<OKUL_VARISLAR>("ID = @ID", new CreaParameter("ID", durak.ID)).Single();
                Assert.Equal((kayitli, Oturum.LS_FIRMA_ID), (okunan.EV_OKUL, okunan.LS_FIRMA_ID));
                // Only BINDI on direction 0 gives a shared stop, with TOPLU 1 and OGRENCI_ID 0.
                // The other three keep Ali's id and TOPLU 0, so INDI on direction 1 makes a school
                // stop of Ali's own.
                Assert.Equal(eylem == "BINDI" && evOkul == 0 ? (1, 0) : (0, Ogrenci1), (okunan.TOPLU, okunan.OGRENCI_ID));
            }
        }

        [Fact]
        public void SaveOgrenciResim_keeps_the_photo()
        {
            // The string is stored and read back unchanged in RESMI.
            Assert.True(Servis.SaveOgrenciResim(Ogrenci1, "iVBORw0KGgo="));

            Assert.Equal("iVBORw0KGgo=", Servis.GetEntities<OGRENCI>("ID = @ID", new CreaParameter("ID", Ogrenci1)).Single().RESMI);
        }

        [Fact]
        public void SetOgrenciIslemTamamlandi_marks_one_students_or_the_whole_trips_actions_done()
        {
            Eylem(Ogrenci1, "BINDI", 1, 40.99, 29.03);
            Eylem(Ogrenci2, "BINDI", 1, 40.995, 29.04);

            // With a student id, only that student's actions are marked: in ID order, Ali's row
            // gives 1 and Zeynep's gives null.
            Servis.SetOgrenciIslemTamamlandi(Ogrenci1, Yolculuk);
            Assert.Equal(new int?[] { 1, null }, Eylemler().Select(x => x.ISLEM));

            // A null student id marks every action of the trip.
            Servis.SetOgrenciIslemTamamlandi(null, Yolculuk);
            Assert.Equal(new int?[] { 1, 1 }, Eylemler().Select(x => x.ISLEM));
        }

        [Fact]
        public void SetEvAdresiYakinlasti_tells_by_the_students_flag_once_a_trip()
        {
            // Ali's own flag is on, and both a phone number and an e-mail address are set on the
            // student row; no parent setting exists.
            Calistir("UPDATE OGRENCI SET EVE_DONUS_SERVIS_YAKLASTI = 1, VELI_GSM = '05001112233', VELI_EMAIL = 'ali@ornek.com' WHERE ID = @ID", new CreaParameter("ID", Ogrenci1));

            Assert.True(Servis.SetEvAdresiYakinlasti(Ogrenci1, Ev1, "Ev Ali", Yolculuk, 0));
            // Two calls with the same stop and trip are expected to leave three rows in all, each
            // with this exact message and AYAR_ID 0.
            Assert.True(Servis.SetEvAdresiYakinlasti(Ogrenci1, Ev1, "Ev Ali", Yolculuk, 0));

            Assert.Equal(3, Bildirimler().Length);
            Assert.All(Bildirimler(), x => Assert.Equal(("Merhaba Servis Ev Ali Adresine Gelmek Üzere", 0), (x.MESAJ, x.AYAR_ID)));
        }

        [Fact]
        public void SetEvAdresiYakinlasti_tells_by_the_parents_settings_once_a_trip()
        {
            Ekle("VELI_AYARLAR", new { VELI_ID = Veli, AYARLAR_ID = Ayar("EVE DONUS SERVIS YAKLASTI"), DEGER = 1 });
            Ekle("VELI_AYARLAR", new { VELI_ID = Veli, AYARLAR_ID = Ayar("BILDIRIM SMS"), DEGER = 1 });

            Servis.SetEvAdresiYakinlasti(Ogrenci1, Ev1, "Ev Ali", Yolculuk, 0);
            Servis.SetEvAdresiYakinlasti(Ogrenci1, Ev1, "Ev Ali", Yolculuk, 0);

            VELI_BILDIRIM bildirim = Assert.Single(Bildirimler());
            // Through parent settings, only one row is expected from the two calls, and its
            // message has a comma after Merhaba, unlike the flag path's message.
            Assert.Equal((Veli, Ayar("EVE DONUS SERVIS YAKLASTI"), "Merhaba, Servis Ev Ali Adresine Gelmek Üzere"), (bildirim.VELI_ID, bildirim.AYAR_ID, bildirim.MESAJ));
        }

        [Fact]
        public void SetYolculukReset_cancels_the_trip()
        {
            Eylem(Ogrenci1, "BINDI", 1, 40.99, 29.03);

            // Reset marks the trip's action with IPTAL_TARIHI rather than deleting it, and the
            // route's next load starts a new trip.
            Assert.True(Servis.SetYolculukReset(Yolculuk));

            Assert.NotNull(Assert.Single(Eylemler()).IPTAL_TARIHI);
            Assert.Equal("YENI", Servis.GetServisAraciOgrencileri(Guzergah).YOLCULUK_DURUMU);
        }

        [Fact]
        public void GetMsj_lists_the_tablets_unread_messages_and_SetMsjOkundu_marks_one_read()
        {
            // The trip Guid serves as a unique device id; the messages' TABLET_ID refers to this
            // tablet row's ID.
            int tablet = Ekle("TABLET_SABITLER", new { CIHAZ_ID = Yolculuk, SERVIS_ARACI_ID = Arac, LS_FIRMA_ID = Oturum.LS_FIRMA_ID });
            int ilk = Ekle("MESAJ", new { TABLET_ID = tablet, MESAJ = "Okul erken bitiyor", TARIH = DateTime.Now });
            int ikinci = Ekle("MESAJ", new { TABLET_ID = tablet, MESAJ = "Yarın tatil", TARIH = DateTime.Now });
            // Both unread messages are expected, in ID order.
            Assert.Equal(new[] { ilk, ikinci }, Servis.GetMsj(tablet).Select(x => x.ID));

            Assert.True(Servis.SetMsjOkundu(tablet, ilk));

            // After the first is marked read, only the second is listed.
            Assert.Equal("Yarın tatil", Assert.Single(Servis.GetMsj(tablet)).MESAJ);
        }
    }
}
