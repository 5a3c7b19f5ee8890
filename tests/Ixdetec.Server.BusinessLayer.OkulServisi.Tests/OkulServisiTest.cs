/*
 * Base class for the BL tests. Its constructor writes a fresh company's route, bus, users,
 * students, stops and parent link straight to the database. Ekle, Deger and Calistir each open a
 * CreatechDatabase of their own, while Eylem, Eylemler and Bildirimler go through the
 * session-bound ServisAraciBL in Servis. Nothing here deletes rows; tests stay apart by the random
 * company id and the per-instance trip id.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using CreatechFramework.CommonClasses;
using CreatechFramework.IDatabase;
using Ixdetec.Server.BusinessLayer.OkulServisi;
using Ixdetec.Server.DataClasses.OkulServisi;

namespace Ixdetec.Server.BusinessLayer.OkulServisi.Tests
{
    /// <summary>
    /// Each test gets its own company: a route with a bus, two students with home stops 57 m from where the
    /// hostess stands, a school stop, and a parent of the first student.
    /// </summary>
    public abstract class OkulServisiTest
    {
        /// <summary>
        /// Session of the fixture's company with the parent as user; it is built only after the
        /// rows exist, because it needs Veli's id.
        /// </summary>
        protected readonly LsSession Oturum;
        /// <summary>
        /// Ids returned by the constructor's INSERTs: Ev1 and Ev2 are the two students' home stops,
        /// and Okul is the shared school stop.
        /// </summary>
        protected readonly int Guzergah, Arac, Hostes, Veli, Ogrenci1, Ogrenci2, Ev1, Ev2, Okul;
        /// <summary>
        /// xUnit makes one instance per test, so this Guid gives each test its own trip id; some
        /// tests also reuse it as a unique tablet device id.
        /// </summary>
        protected readonly string Yolculuk = Guid.NewGuid().ToString();
        protected readonly ServisAraciBL Servis;

        protected OkulServisiTest()
        {
            // Random.Next excludes its upper bound, so ids run from 1000 to int.MaxValue - 1. The
            // inserts below use this local because Oturum is not set yet.
            int firma = Random.Shared.Next(1000, int.MaxValue);
            Guzergah = Ekle("GUZERGAH", new { ADI = "Güzergah " + firma, LS_FIRMA_ID = firma });
            Arac = Ekle("SERVIS_ARACI", new { PLAKA = "34 T " + firma, LS_FIRMA_ID = firma });
            Ekle("SERVIS_ARACI_GUZERGAHLARI", new { SERVIS_ARAC_ID = Arac, GUZERGAH_ID = Guzergah });
            Hostes = Ekle("LS_KULLANICI", new { SIFRE = "hostes" });
            // Only the parent has a phone and a push id, and both are built from the company id.
            // This lets a test find its own SMS line in the shared outbox file, for example 0555
            // followed by the company number.
            Veli = Ekle("LS_KULLANICI", new { SIFRE = "eski", GSM_NO = "0555" + firma, PUSH_ID_MOBIL = "push" + firma });
            Ogrenci1 = Ekle("OGRENCI", new { ADI = "Ali", SOYADI = "Yılmaz", GUZERGAH_ID = Guzergah, LS_FIRMA_ID = firma });
            Ogrenci2 = Ekle("OGRENCI", new { ADI = "Zeynep", SOYADI = "Kaya", GUZERGAH_ID = Guzergah, LS_FIRMA_ID = firma });
            // Home stops have EV_OKUL 0 and one student each; the school stop below has EV_OKUL 1,
            // TOPLU 1 and OGRENCI_ID 0 in place of a student.
            Ev1 = Ekle("OKUL_VARISLAR", new { ADI = "Ev Ali", ENLEM = 40.99, BOYLAM = 29.03, EV_OKUL = 0, OGRENCI_ID = Ogrenci1, LS_FIRMA_ID = firma });
            Ev2 = Ekle("OKUL_VARISLAR", new { ADI = "Ev Zeynep", ENLEM = 40.995, BOYLAM = 29.04, EV_OKUL = 0, OGRENCI_ID = Ogrenci2, LS_FIRMA_ID = firma });
            Okul = Ekle("OKUL_VARISLAR", new { ADI = "Okul", ENLEM = 40.98, BOYLAM = 29.025, EV_OKUL = 1, TOPLU = 1, OGRENCI_ID = 0, LS_FIRMA_ID = firma });
            // Only the first student has a parent, so tests on parent settings act on Ogrenci1.
            Ekle("OGRENCI_VELI", new { OGRENCI_ID = Ogrenci1, VELI_ID = Veli });
            // Servis is bound to this session, so its BL calls run as this company's parent user.
            Oturum = new LsSession { LS_FIRMA_ID = firma, KULLANICI_ID = Veli };
            Servis = new ServisAraciBL(Oturum);
        }

        /// <summary>
        /// The hostess records an action of this test's trip, 57 m north of the given stop (0, 0: no location)
        /// </summary>
        protected COMPLEX_OGRENCI_EYLEM_KAYIT Eylem(int ogrenci, string eylem, int evOkul, double enlem = 0, double boylam = 0)
        {
            // ENLEM gets +0.0005 degrees so the point lies just north of the stop rather than on
            // it: a stop at 40.99 is recorded at 40.9905. An enlem of 0 stays 0, and with the
            // default boylam the action carries no location. Every other field comes from the
            // fixture, so all of a test's actions share one trip, hostess, bus and route.
            return Servis.SaveOgrenciServisEylem(new OGRENCI_SERVIS_EYLEM
            {
                YOLCULUK_ID = Yolculuk,
                OGRENCI_ID = ogrenci,
                HOSTES_ID = Hostes,
                SERVIS_ARACI_ID = Arac,
                GUZERGAH_ID = Guzergah,
                EYLEM = eylem,
                EV_OKUL = evOkul,
                ENLEM = enlem == 0 ? 0 : enlem + 0.0005,
                BOYLAM = boylam,
                ISLEM_TARIHI = DateTime.Now,
                LS_FIRMA_ID = Oturum.LS_FIRMA_ID
            });
        }

        /// <summary>
        /// Reads the trip's stored actions directly with GetEntities; the ORDER BY rides in the
        /// where text, so rows come back by ascending ID.
        /// </summary>
        protected OGRENCI_SERVIS_EYLEM[] Eylemler()
        {
            return Servis.GetEntities<OGRENCI_SERVIS_EYLEM>("YOLCULUK_ID = @YOLCULUK_ID ORDER BY ID", new CreaParameter("YOLCULUK_ID", Yolculuk));
        }

        /// <summary>
        /// Same as Eylemler, for the trip's notification rows.
        /// </summary>
        protected VELI_BILDIRIM[] Bildirimler()
        {
            return Servis.GetEntities<VELI_BILDIRIM>("YOLCULUK_ID = @YOLCULUK_ID ORDER BY ID", new CreaParameter("YOLCULUK_ID", Yolculuk));
        }

        /// <summary>
        /// Looks a setting up by its name; a name with no row gives 0, through Deger's default.
        /// </summary>
        protected static int Ayar(string adi)
        {
            return Deger<int>("SELECT ID FROM AYARLAR WHERE ADI = @ADI", new CreaParameter("ADI", adi));
        }

        protected static int Ekle(string tablo, object alanlar)
        {
            PropertyInfo[] p = alanlar.GetType().GetProperties();
            return Deger<int>("INSERT INTO " + tablo + " (" + String.Join(", ", p.Select(x => x.Name)) + ") VALUES (" + String.Join(", ", p.Select(x => "@" + x.Name)) + ") RETURNING ID",
                p.Select(x => new CreaParameter(x.Name, x.GetValue(alanlar))).ToArray());
        }

        /// <summary>
        /// Runs a query on its own CreatechDatabase and returns the first column of the first row,
        /// converted to T, or to T's underlying type when T is nullable. No row or a NULL gives
        /// default(T), for example 0 for int.
        /// </summary>
        protected static T Deger<T>(string sql, params CreaParameter[] parameters)
        {
            CreatechDatabase db = new CreatechDatabase();
            try
            {
                using (DbDataReader dr = db.GetDataReader(sql, parameters))
                {
                    return dr.Read() && !dr.IsDBNull(0) ? (T)Convert.ChangeType(dr.GetValue(0), Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T)) : default(T);
                }
            }
            finally
            {
                // Runs after the reader is disposed, on success or on exception, so the connection
                // opened for this call is closed.
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Runs a statement on a fresh CreatechDatabase, apart from Servis's connection; tests use
        /// it to set student flags and contacts before an action.
        /// </summary>
        protected static void Calistir(string sql, params CreaParameter[] parameters)
        {
            new CreatechDatabase().ExecuteNonQuery(sql, parameters);
        }
    }
}
