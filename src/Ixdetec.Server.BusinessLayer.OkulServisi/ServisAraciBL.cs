/*
 * Records per-student trip events for a service route, matches reported positions against stored
 * address points, keeps each vehicle's last position and starts message sends through MailGonder,
 * MesajPaneli, SesliArama and OnesignalNotifications, logging every send in VELI_BILDIRIM.
 * SaveOgrenciServisEylem and SaveTopluVaris write events inside a transaction on the shared Db.
 * Both call VeliBildirim before each event is saved and SetOgrenciIslemTamamlandi after an 'INDI'.
 * GetServisAraciOgrencileri picks or creates the trip id that later calls carry as YOLCULUK_ID,
 * and SetYolculukReset cancels it. Each data reader is closed and Db.CloseConnection called before
 * the method issues its next command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using CreatechFramework.CommonClasses;
using CreatechFramework.BLBase;
using CreatechFramework.BLBase.ServerToolkit;

using Ixdetec.Server.DataClasses.OkulServisi;

using Ixdetec.Server.IBusinessLayer.IOkulServisi;

namespace Ixdetec.Server.BusinessLayer.OkulServisi
{
    /// <summary>
    /// Business-layer service built on BusinessLayerBase. Every query and write goes through the
    /// inherited Db, GetEntities, GetCustomEntities and SaveEntity, and LsSession supplies the
    /// LS_FIRMA_ID used in the firm filters and stamped on the records this class creates. The
    /// class declares no fields of its own, so anything that lasts between calls lives in database
    /// tables: the trip id and ISLEM marks in OGRENCI_SERVIS_EYLEM, the address points in
    /// OKUL_VARISLAR and the send log in VELI_BILDIRIM.
    /// </summary>
    public class ServisAraciBL : BusinessLayerBase, IServisAraciBL
    {
        /// <summary>
        /// Builds the service from a session only; Db is whatever BusinessLayerBase sets up for
        /// this constructor.
        /// </summary>
        public ServisAraciBL(LsSession session) : base(session) 
        { 
        }

        /// <summary>
        /// Takes an explicit ICreatechDatabase, so the caller decides which database object this
        /// instance uses as Db.
        /// </summary>
        public ServisAraciBL(LsSession session, CreatechFramework.IDatabase.ICreatechDatabase db) : base(session, db)
        {
        }

        /// <summary>
        /// Returns the SERVIS_ARACI rows the base GetEntities yields when given no filter and no
        /// parameters. Any failure is rethrown through CreateException as a DATABASE error with a
        /// fixed listing message, so callers never see the raw exception.
        /// </summary>
        public SERVIS_ARACI[] GetServisAraclari()
        {
            try
            {
                return base.GetEntities<SERVIS_ARACI>(null, null);
            }
            catch (Exception exc)
            {
                throw base.CreateException(exc, EHataTipi.DATABASE, "Servis araçları listelenemedi. Listeleme işlemi sırasında hata oluştu.", true);
            }
        }

        /// <summary>
        /// Decides which trip a route is on and returns it together with the route's student list.
        /// If a qualifying event row exists, its YOLCULUK_ID, EV_OKUL and SERVIS_ARACI_ID are
        /// reused and YOLCULUK_DURUMU is 'ESKI'. Otherwise a new GUID string becomes the trip id,
        /// YOLCULUK_DURUMU is 'YENI' and EV_OKUL is -1. The other methods of this class key their
        /// work on that value as YOLCULUK_ID, so this lookup decides whether saves join an existing
        /// trip or start a fresh one.
        /// </summary>
        public COMPLEX_SERVISIN_OGRENCILERI GetServisAraciOgrencileri(int guzergahId)
        {
            try
            {
                COMPLEX_SERVISIN_OGRENCILERI complexData = new COMPLEX_SERVISIN_OGRENCILERI();

                // Defaults that stay in place when the query returns no row: empty trip id,
                // vehicle 0 and EV_OKUL 0. The empty id is what later selects the 'YENI' branch.
                string yolculukId = "";
                int servisId = 0;
                int evOkul = 0;

                // Finds one non-cancelled event on the route whose EYLEM is not 'GELMEDI' and
                // whose student still has a non-cancelled OGRENCI row. The row qualifies while its
                // ISLEM is NULL, or, once ISLEM is set, as long as some non-cancelled student of
                // the route has no non-cancelled event on it yet. Example: every student has
                // events and all rows carry ISLEM = 1, so nothing matches and a new trip starts.
                // Add one student with no event, and the old trip is returned again.
                string sql = @"
SELECT TOP 1
O.YOLCULUK_ID,
O.SERVIS_ARACI_ID,
O.EV_OKUL
FROM OGRENCI_SERVIS_EYLEM AS O
WHERE 
O.GUZERGAH_ID = @GUZERGAH_ID AND O.IPTAL_TARIHI IS NULL
AND O.EYLEM <> 'GELMEDI'
AND EXISTS(SELECT 1 FROM OKUL_SERVIS.dbo.OGRENCI AS OG 
WHERE 
OG.ID = O.OGRENCI_ID 
AND OG.IPTAL_TARIHI IS NULL 
)
AND (
O.ISLEM IS NULL
OR 
EXISTS
(
SELECT
1
FROM OKUL_SERVIS.dbo.OGRENCI AS OG
WHERE 
OG.IPTAL_TARIHI IS NULL 
AND OG.GUZERGAH_ID = @GUZERGAH_ID
AND NOT EXISTS(
SELECT 1
FROM OGRENCI_SERVIS_EYLEM AS O
WHERE 
O.GUZERGAH_ID = @GUZERGAH_ID 
AND O.IPTAL_TARIHI IS NULL
AND O.OGRENCI_ID = OG.ID
)
)
)
";

                // The route id is the only parameter; the same @GUZERGAH_ID feeds all three places
                // the query refers to it.
                DbDataReader dr = Db.GetDataReader(sql, new CreaParameter("@GUZERGAH_ID", guzergahId));
                // Only the first row is read; without one the defaults above remain.
                if (dr.Read())
                {
                    // DBNull columns fall back to the defaults. The casts need YOLCULUK_ID to come
                    // back as a string and the other two as int; any other type makes the cast
                    // throw, and the catch below wraps that as a DATABASE error.
                    yolculukId = dr["YOLCULUK_ID"] == DBNull.Value ? "" : (string)dr["YOLCULUK_ID"];
                    evOkul = dr["EV_OKUL"] == DBNull.Value ? 0 : (int)dr["EV_OKUL"];
                    servisId = dr["SERVIS_ARACI_ID"] == DBNull.Value ? 0 : (int)dr["SERVIS_ARACI_ID"];
                }
                // The reader is closed and the connection released before
                // GetServisAracindakiOgrenciler runs its own queries on the same Db.
                dr.Close();
                Db.CloseConnection();

                // The student list is fetched with the id read above, before any new GUID is
                // generated, so for a new trip it is queried with the empty string.
                complexData.OGRENCILER = GetServisAracindakiOgrenciler(yolculukId, guzergahId);

                // An empty id means no event row qualified, so the result is built as a new trip.
                if (yolculukId == "")
                {
                    // A fresh GUID string becomes the trip id. EV_OKUL is set to -1 instead of a
                    // stored value, the same -1 that GetServisAracindakiOgrenciler gives a student
                    // whose EV_OKUL is null.
                    complexData.YOLCULUK_ID = Guid.NewGuid().ToString();
                    complexData.YOLCULUK_DURUMU = "YENI";
                    complexData.EV_OKUL = -1;
                }
                else
                {
                    complexData.YOLCULUK_ID = yolculukId;
                    complexData.YOLCULUK_DURUMU = "ESKI";
                    complexData.EV_OKUL = evOkul;
                }

                // SERVIS_ARACI_ID is 0 for a new trip because nothing was read.
                complexData.SERVIS_ARACI_ID = servisId;
                complexData.GUZERGAH_ID = guzergahId;

                return complexData;
            }
            catch (Exception exc)
            {
                // Errors from the query, the casts or the student list all end here and are
                // wrapped as one DATABASE error.
                throw base.CreateException(exc, EHataTipi.DATABASE, "Servisin öğrencileri listelenemedi. Listeleme işlemi sırasında hata oluştu.", true);
            }
        }

        /// <summary>
        /// Saves one event of one student inside a transaction and reports the outcome in
        /// COMPLEX_OGRENCI_EYLEM_KAYIT. Sending the same event again removes the student's events
        /// for the trip instead of adding one. Otherwise the position, if given, must lie near a
        /// known address point (except for 'GELMEDI'). VeliBildirim then starts the notifications,
        /// the event is saved, and SERVIS_TAMAM tells whether every route student now has an 'INDI'
        /// or 'GELMEDI' in the trip. OGRENCI_ID, HOSTES_ID, SERVIS_ARACI_ID and GUZERGAH_ID must
        /// have values, since .Value throws otherwise.
        /// </summary>
        public COMPLEX_OGRENCI_EYLEM_KAYIT SaveOgrenciServisEylem(OGRENCI_SERVIS_EYLEM data)
        {
            try
            {
                // The transaction opens before any read, so every exit below must end it. The
                // repeat and normal paths commit; the address miss and the catch roll back.
                Db.BeginTransaction();

                COMPLEX_OGRENCI_EYLEM_KAYIT result = new COMPLEX_OGRENCI_EYLEM_KAYIT();

                // Looks for an earlier event identical in trip, student, hostes, vehicle, route
                // and EYLEM.
                OGRENCI_SERVIS_EYLEM[] kayitliEylem = GetOgrenciServisEylemKontrol(data.YOLCULUK_ID, data.OGRENCI_ID.Value, data.HOSTES_ID.Value, data.SERVIS_ARACI_ID.Value, data.GUZERGAH_ID.Value, data.EYLEM);

                // A match means the same event is being sent again, so it is undone. Every row of
                // this student in this trip is deleted, whatever its EYLEM, and success is
                // reported without notifying anyone. Example: a student with 'BINDI' and then
                // 'INDI' in trip T who sends the same 'INDI' again loses both rows.
                if (kayitliEylem != null && kayitliEylem.Length > 0)
                {                    
                    for (int i = 0; i < kayitliEylem.Length; i++)
                    {
                        Db.ExecuteNonQuery("DELETE OGRENCI_SERVIS_EYLEM WHERE YOLCULUK_ID = @YOLCULUK_ID AND OGRENCI_ID=@OGRENCI_ID",
                             new CreaParameter("YOLCULUK_ID", data.YOLCULUK_ID),
                             new CreaParameter("OGRENCI_ID", data.OGRENCI_ID));
                    }

                    // ADRES and KAYIT are both true here even though nothing new was stored;
                    // SERVIS_TAMAM is not set on this path.
                    result.ADRES = true;
                    result.KAYIT = true;
                    Db.CommitTransaction();
                    return result;
                }

                // The address check runs only when both coordinates are non-zero. A zero ENLEM or
                // BOYLAM skips it, and OKUL_VARISLAR_ID keeps whatever value the caller sent.
                if (data.ENLEM != 0 && data.BOYLAM != 0)
                {
                    // Finds one non-cancelled address point of the firm within the distance limit.
                    // The paired CASE expressions switch off the student filter for EV_OKUL 0 with
                    // 'BINDI': both sides become 1, so any point of the firm qualifies. In every
                    // other case OV.OGRENCI_ID must equal the student. Both points are built as
                    // well-known text 'POINT(BOYLAM ENLEM)', and dbo.fn_ikiBolgeMesafe must return
                    // less than 250 for a match.
                    string sql = @"SELECT TOP 1
                                OV.ID
                                FROM OKUL_VARISLAR OV 
                                WHERE OV.IPTAL_TARIHI IS NULL
                                AND OV.LS_FIRMA_ID = @LS_FIRMA_ID
                                AND (CASE WHEN @EV_OKUL = 0 AND @EYLEM = 'BINDI' THEN 1 ELSE OV.OGRENCI_ID END) = (CASE WHEN @EV_OKUL = 0 AND @EYLEM = 'BINDI' THEN 1 ELSE @OGRENCI_ID END)
                                AND dbo.fn_ikiBolgeMesafe('POINT(' + CONVERT(NVARCHAR(50), OV.BOYLAM) + ' ' + CONVERT(NVARCHAR(50), OV.ENLEM) +  ')' , 'POINT(' + @BOYLAM_METNI + ' ' + @ENLEM_METNI +  ')' ) < 250";

                    // The coordinates go in as text because the query pastes them into the POINT
                    // strings. Replace turns a comma decimal separator, as produced under cultures
                    // such as tr-TR, into a dot. Example: 41,0082 becomes 41.0082.
                    DbDataReader dr = Db.GetDataReader(sql, new CreaParameter("LS_FIRMA_ID", LsSession.LS_FIRMA_ID),
                        new CreaParameter("OGRENCI_ID", data.OGRENCI_ID),
                        new CreaParameter("EV_OKUL", data.EV_OKUL),
                        new CreaParameter("EYLEM", data.EYLEM),
                        new CreaParameter("BOYLAM_METNI", data.BOYLAM.ToString().Replace(",", ".")),
                        new CreaParameter("ENLEM_METNI", data.ENLEM.ToString().Replace(",", ".")));

                    // Stays 0 when no point qualifies; that 0 is what the check below tests.
                    int okvID = 0;

                    if (dr.Read())
                    {
                        // A NULL ID is read as 0 and is treated the same as no match.
                        okvID = dr["ID"] == DBNull.Value ? 0 : (int)dr["ID"];
                    }

                    // Reader and connection are released before the link lookup and the saves that
                    // follow.
                    dr.Close();
                    Db.CloseConnection();

                    // No nearby point rejects every action except 'GELMEDI'. The transaction is
                    // rolled back and the result has ADRES false, KAYIT true and a message in MSJ.
                    // A 'GELMEDI' continues with okvID 0.
                    if (okvID == 0 && data.EYLEM != "GELMEDI")
                    {
                        result.ADRES = false;
                        result.KAYIT = true;
                        result.MSJ = "Adres bulunamadı...";

                        Db.RollbackTransaction();
                        return result;
                    }

                    // The matched point id is stored on the event before the event is saved.
                    data.OKUL_VARISLAR_ID = okvID;

                    // Links the student to the matched point only once. An existing
                    // OGRENCI_OKUL_VARISLAR row for the same point and student prevents a second
                    // insert.
                    OGRENCI_OKUL_VARISLAR[] temp = base.GetEntities<OGRENCI_OKUL_VARISLAR>("OKUL_VARISLAR_ID = @OKUL_VARISLAR_ID AND OGRENCI_ID = @OGRENCI_ID",
                        new CreaParameter("OKUL_VARISLAR_ID", okvID),
                        new CreaParameter("OGRENCI_ID", data.OGRENCI_ID));

                    if (temp == null || temp.Length == 0)
                    {
                        // New link rows get BILDIRIM_ID 1 and the session's firm.
                        base.SaveEntity(new OGRENCI_OKUL_VARISLAR
                        {
                            BILDIRIM_ID = 1,
                            LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                            OGRENCI_ID = data.OGRENCI_ID,
                            OKUL_VARISLAR_ID = okvID
                        });
                    }
                }
                // Notifications start before the event row is written. If VeliBildirim throws, the
                // catch rolls back and the event is not saved. Sends already started on their own
                // threads are not part of the database transaction and go on.
                VeliBildirim(data);

                // The event is saved as sent, including the OKUL_VARISLAR_ID set above when a
                // point matched.
                base.SaveEntity<OGRENCI_SERVIS_EYLEM>(data);

                result.ADRES = true;
                result.KAYIT = true;

                // An 'INDI' sets ISLEM = 1 on this student's rows for the trip. This changes which
                // rows GetServisAraciOgrencileri can pick for the route.
                if (data.EYLEM == "INDI")
                {
                    SetOgrenciIslemTamamlandi(data.OGRENCI_ID.Value, data.YOLCULUK_ID);
                }

                // Starts as true and is cleared below if any route student is still open.
                result.SERVIS_TAMAM = true;

                // Reads the events of the trip, including the one just saved, to judge whether the
                // trip is finished.
                OGRENCI_SERVIS_EYLEM[] ogrenciEylems = base.GetEntities<OGRENCI_SERVIS_EYLEM>("YOLCULUK_ID = @YOLCULUK_ID ", new CreaParameter("YOLCULUK_ID", data.YOLCULUK_ID));

                if (ogrenciEylems != null && ogrenciEylems.Length > 0)
                {
                    // Every OGRENCI row of the route is checked. A student counts as finished only
                    // with an 'INDI' or 'GELMEDI' event in this trip. Example: students A, B and
                    // C, where A has 'INDI', B has 'GELMEDI' and C only 'BINDI', give SERVIS_TAMAM
                    // false. Once C gets 'INDI' it becomes true.
                    List<OGRENCI> ogrenciler = base.GetEntities<OGRENCI>("GUZERGAH_ID = @GUZERGAH_ID",
                        new CreaParameter("@GUZERGAH_ID", data.GUZERGAH_ID.Value)).ToList();
                    for (int i = 0; i < ogrenciler.Count; i++)
                    {
                        // One unfinished student is enough to clear the flag; the loop keeps
                        // running, but the value can only go from true to false.
                        if (!ogrenciEylems.Any(x => x.OGRENCI_ID == ogrenciler[i].ID && (x.EYLEM == "GELMEDI" || x.EYLEM == "INDI")))
                        {
                            result.SERVIS_TAMAM = false;
                        }
                    }
                }

                // Commits the link row, the event, the ISLEM update and the notification log rows
                // together.
                Db.CommitTransaction();

                return result;
            }
            catch (Exception exc)
            {
                // Rolls back whatever this call wrote before the failure and rethrows it wrapped
                // as a DATABASE error.
                Db.RollbackTransaction();
                throw base.CreateException(exc, EHataTipi.DATABASE, "Öğrenci servis eylem kaydedilemedi", true);
            }
        }

        /// <summary>
        /// Turns every open event of a trip into an 'INDI' in one transaction, optionally tied to a
        /// shared address point near the given position. With hataKontrol 1 it first requires that
        /// each route student has at least one event in the trip. The result flags separate the
        /// outcomes. HATA true with KAYIT false means the check failed or nothing was open. ADRES
        /// false with KAYIT true means no shared point was close enough. ADRES and KAYIT true with
        /// HATA false means success.
        /// </summary>
        public COMPLEX_OGRENCI_EYLEM_KAYIT SaveTopluVaris(string yolculukId, double enlem, double boylam, int guzergahId, int hataKontrol)
        {
            try
            {
                Db.BeginTransaction();

                COMPLEX_OGRENCI_EYLEM_KAYIT result = new COMPLEX_OGRENCI_EYLEM_KAYIT();

                // Only the value 1 turns the completeness check on; any other value skips it.
                if (hataKontrol == 1)
                {
                    OGRENCI_SERVIS_EYLEM[] ogrenciEylem = base.GetEntities<OGRENCI_SERVIS_EYLEM>("YOLCULUK_ID = @YOLCULUK_ID ", new CreaParameter("YOLCULUK_ID", yolculukId));

                    // The check runs only when the trip has events. With none it is skipped, and
                    // the open-event query below finds nothing, which gives the HATA result
                    // anyway.
                    if (ogrenciEylem != null && ogrenciEylem.Length > 0)
                    {
                        List<OGRENCI> ogrenciler = base.GetEntities<OGRENCI>("GUZERGAH_ID = @GUZERGAH_ID",
                        new CreaParameter("@GUZERGAH_ID", guzergahId)).ToList();

                        for (int i = 0; i < ogrenciler.Count; i++)
                        {
                            // Any event counts here, whatever its EYLEM. The first route student
                            // without one aborts the whole call with a rollback.
                            if (!ogrenciEylem.Any(x => x.OGRENCI_ID == ogrenciler[i].ID))
                            {
                                // HATA true with KAYIT false tells the caller that some route
                                // student has no event yet.
                                result.ADRES = false;
                                result.KAYIT = false;
                                result.HATA = true;

                                Db.RollbackTransaction();
                                return result;
                            }
                        }
                    }
                }

                // Open events are those of the trip that are not 'GELMEDI' and belong to a student
                // with no 'INDI' in the trip. Example: A has 'BINDI', B has 'BINDI' and 'INDI',
                // and C has 'GELMEDI'. Only A's row is returned, so only A gets a new 'INDI'.
                List<OGRENCI_SERVIS_EYLEM> listServisEylem = base.GetEntities<OGRENCI_SERVIS_EYLEM>("YOLCULUK_ID = @YOLCULUK_ID AND EYLEM <> 'GELMEDI' AND OGRENCI_ID NOT IN (SELECT OGRENCI_ID FROM OGRENCI_SERVIS_EYLEM WHERE YOLCULUK_ID = @YOLCULUK_ID AND EYLEM = 'INDI')",
                    new CreaParameter("YOLCULUK_ID", yolculukId)).ToList();

                if (listServisEylem != null && listServisEylem.Count > 0)
                {
                    // Stays 0 when no coordinates are given. In that case the new events are saved
                    // with OKUL_VARISLAR_ID 0 and no link rows are written.
                    int okvID = 0;

                    if (enlem != 0 && boylam != 0)
                    {
                        // Unlike the per-student lookup, only points with TOPLU = 1 qualify, no
                        // student filter applies, and dbo.fn_ikiBolgeMesafe must return less than
                        // 100. In this class only SaveVarislarAdreslerKayit sets TOPLU = 1 on a
                        // point.
                        string sql = @"SELECT TOP 1
                                OV.ID
                                FROM OKUL_VARISLAR OV 
                                WHERE OV.IPTAL_TARIHI IS NULL 
                                AND OV.LS_FIRMA_ID = @LS_FIRMA_ID 
                                AND OV.TOPLU = 1
                                AND dbo.fn_ikiBolgeMesafe('POINT(' + CONVERT(NVARCHAR(50), OV.BOYLAM) + ' ' + CONVERT(NVARCHAR(50), OV.ENLEM) +  ')' , 'POINT(' + @BOYLAM_METNI + ' ' + @ENLEM_METNI +  ')' ) < 100";

                        // Same comma-to-dot conversion as in SaveOgrenciServisEylem, since the
                        // values are pasted into the POINT text.
                        DbDataReader dr = Db.GetDataReader(sql, new CreaParameter("LS_FIRMA_ID", LsSession.LS_FIRMA_ID),
                            new CreaParameter("BOYLAM_METNI", boylam.ToString().Replace(",", ".")),
                            new CreaParameter("ENLEM_METNI", enlem.ToString().Replace(",", ".")));

                        if (dr.Read())
                        {
                            okvID = dr["ID"] == DBNull.Value ? 0 : (int)dr["ID"];
                        }
                        dr.Close();
                        Db.CloseConnection();
                        // Coordinates were given but no shared point is nearby, so nothing is
                        // written. The transaction is rolled back and ADRES false is returned.
                        if (okvID == 0)
                        {
                            result.ADRES = false;
                            result.KAYIT = true;
                            result.HATA = false;

                            Db.RollbackTransaction();
                            return result;
                        }
                    }

                    for (int i = 0; i < listServisEylem.Count; i++)
                    {
                        // Each open row is reused as the template for its 'INDI' row, keeping the
                        // student, trip, route, vehicle and other fields it carries.
                        OGRENCI_SERVIS_EYLEM ogrenciServisEylem = listServisEylem[i];
                        if (enlem != 0 && boylam != 0)
                        {
                            // Same once-per-pair link as in SaveOgrenciServisEylem, here to the
                            // shared point.
                            OGRENCI_OKUL_VARISLAR[] temp = base.GetEntities<OGRENCI_OKUL_VARISLAR>("OKUL_VARISLAR_ID = @OKUL_VARISLAR_ID AND OGRENCI_ID = @OGRENCI_ID",
                            new CreaParameter("OKUL_VARISLAR_ID", okvID),
                            new CreaParameter("OGRENCI_ID", ogrenciServisEylem.OGRENCI_ID));

                            if (temp == null || temp.Length == 0)
                            {
                                base.SaveEntity(new OGRENCI_OKUL_VARISLAR
                                {
                                    BILDIRIM_ID = 1,
                                    LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                    OGRENCI_ID = ogrenciServisEylem.OGRENCI_ID,
                                    OKUL_VARISLAR_ID = okvID
                                });
                            }
                        }

                        // ID is cleared so the object no longer carries the id of the row it was
                        // read from, matching the ID = 0 used for the new records this class
                        // builds. EYLEM, ISLEM_TARIHI and OKUL_VARISLAR_ID are then overwritten.
                        ogrenciServisEylem.ID = 0;
                        ogrenciServisEylem.EYLEM = "INDI";
                        ogrenciServisEylem.ISLEM_TARIHI = DateTime.Now;
                        ogrenciServisEylem.OKUL_VARISLAR_ID = okvID;
                        // EV_OKUL is forced to 1 whatever the original row held. VeliBildirim
                        // therefore sees EV_OKUL 1 with 'INDI' and takes that branch for every
                        // student.
                        ogrenciServisEylem.EV_OKUL = 1;

                        // Notification runs before the save, in the same order as
                        // SaveOgrenciServisEylem.
                        VeliBildirim(ogrenciServisEylem);
                        base.SaveEntity<OGRENCI_SERVIS_EYLEM>(ogrenciServisEylem);

                        // Passing null marks every event of the trip with ISLEM = 1, not only this
                        // student's.
                        SetOgrenciIslemTamamlandi(null, yolculukId);
                    }

                    // Success is reported only after every open row has been rewritten and saved.
                    result.ADRES = true;
                    result.KAYIT = true;
                    result.HATA = false;
                }
                else
                {
                    // No open event: nothing is written, HATA true is returned and the empty
                    // transaction is still committed.
                    result.KAYIT = false;
                    result.ADRES = false;
                    result.HATA = true;
                }

                Db.CommitTransaction();

                return result;
            }
            catch (Exception exc)
            {
                // Any failure inside the loop undoes all rows already written in this call.
                Db.RollbackTransaction();
                throw base.CreateException(exc, EHataTipi.DATABASE, "Toplu okula varış kaydedilemedi", true);
            }
        }

        /// <summary>
        /// Returns the events that match all six values exactly; SaveOgrenciServisEylem treats any
        /// result as a repeated event. Errors are wrapped with the same message the save uses.
        /// </summary>
        public OGRENCI_SERVIS_EYLEM[] GetOgrenciServisEylemKontrol(string yolculukId, int ogrenciId, int hostesId, int servisId, int guzergahId, string eylem)
        {
            try
            {
                return base.GetEntities<OGRENCI_SERVIS_EYLEM>("YOLCULUK_ID = @YOLCULUK_ID AND OGRENCI_ID = @OGRENCI_ID AND SERVIS_ARACI_ID = @SERVIS_ARACI_ID AND HOSTES_ID = @HOSTES_ID AND EYLEM = @EYLEM AND GUZERGAH_ID = @GUZERGAH_ID",
                    new CreaParameter("@YOLCULUK_ID", yolculukId),
                    new CreaParameter("@OGRENCI_ID", ogrenciId),
                    new CreaParameter("@SERVIS_ARACI_ID", servisId),
                    new CreaParameter("@HOSTES_ID", hostesId),
                    new CreaParameter("@EYLEM", eylem),
                    new CreaParameter("@GUZERGAH_ID", guzergahId));
            }
            catch (Exception exc)
            {
                throw base.CreateException(exc, EHataTipi.DATABASE, "Öğrenci servis eylem kaydedilemedi", true);
            }
        }

        /// <summary>
        /// Overwrites the vehicle's single stored position together with EV_OKUL and YOLCULUK_ID,
        /// stamping TARIH with the database server's GETDATE(). No history row is kept by this
        /// method.
        /// </summary>
        public bool SaveServisAraciKonum(int servisAraciId, double enlem, double boylam, int guzergahId, int evOkul, string yolculukId)
        {
            try
            {
                // The update is skipped only when both coordinates are zero, and true is still
                // returned. Example: ENLEM 0 with BOYLAM 29.1 is stored here, while
                // SaveOgrenciServisEylem would skip its address check for the same pair.
                if (enlem == 0 && boylam == 0)
                {
                    return true;
                }

                // The coordinates are passed as numeric parameters, so no decimal-separator
                // conversion is needed, unlike the text-built POINT queries.
                Db.ExecuteNonQuery("UPDATE SERVIS_ARACI SET ENLEM = @ENLEM, BOYLAM = @BOYLAM, TARIH = GETDATE(), EV_OKUL = @EV_OKUL, YOLCULUK_ID = @YOLCULUK_ID WHERE ID = @ID",                    
                    new CreaParameter("ENLEM", enlem),
                    new CreaParameter("BOYLAM", boylam),
                    new CreaParameter("ID", servisAraciId),
                    new CreaParameter("EV_OKUL", evOkul),
                    new CreaParameter("YOLCULUK_ID", yolculukId));

                return true;                
            }
            catch (Exception exc)
            {
                throw base.CreateException(exc, EHataTipi.DATABASE, "Servis araç konum kaydedilemedi", true);
            }
        }

        /// <summary>
        /// Stores an address point for the session's firm after rewriting EV_OKUL from the EYLEM it
        /// came with. Only 'BINDI' changes the value. 'BINDI' with 0 becomes a shared point
        /// (EV_OKUL 1, TOPLU 1, OGRENCI_ID 0) that SaveTopluVaris can match. 'BINDI' with 1 becomes
        /// 0, and 'INDI' keeps its value. Any other EYLEM or EV_OKUL passes through unchanged.
        /// Returns true after the save; failures are wrapped as DATABASE errors.
        /// </summary>
        public bool SaveVarislarAdreslerKayit(OKUL_VARISLAR data)
        {
            try
            {
                // The firm always comes from the session, overriding any value the caller set.
                data.LS_FIRMA_ID = LsSession.LS_FIRMA_ID;

                // Shared point: OGRENCI_ID 0 detaches it from every student, and TOPLU 1 is what
                // the SaveTopluVaris query requires.
                if (data.EYLEM == "BINDI" && data.EV_OKUL == 0)
                {
                    data.EV_OKUL = 1;
                    data.TOPLU = 1;
                    data.OGRENCI_ID = 0;
                }
                else
                {
                    // Both 'INDI' branches assign the value the field already holds.
                    if (data.EYLEM == "INDI" && data.EV_OKUL == 0)
                    {
                        data.EV_OKUL = 0;
                    }
                    else
                    {
                        if (data.EYLEM == "INDI" && data.EV_OKUL == 1)
                        {
                            data.EV_OKUL = 1;
                        }
                        else
                        {
                            // 'BINDI' with 1 becomes 0. Points stored with EV_OKUL 0 are the ones
                            // GetServisAracindakiOgrenciler lists per student.
                            if (data.EYLEM == "BINDI" && data.EV_OKUL == 1)
                            {
                                data.EV_OKUL = 0;
                            }
                        }
                    }
                }

                base.SaveEntity<OKUL_VARISLAR>(data);
                return true;
            }
            catch (Exception exc)
            {
                throw base.CreateException(exc, EHataTipi.DATABASE, "Okul varışlar kaydedilemedi", true);
            }
        }

        /// <summary>
        /// Builds the student list for a route and trip: one entry per row of the COMPLEX_OGRECILER
        /// custom query. Each entry's addresses are that student's OKUL_VARISLAR rows with EV_OKUL
        /// 0. An empty result gives an empty array, not null. Errors are rethrown unchanged, so
        /// GetServisAraciOgrencileri wraps them with its own message.
        /// </summary>
        public CUSTOM_SERVISIN_OGRENCILERI[] GetServisAracindakiOgrenciler(string yolculukId, int guzergahId)
        {
            try
            {
                List<CUSTOM_SERVISIN_OGRENCILERI> list = new List<CUSTOM_SERVISIN_OGRENCILERI>();
                // The custom query takes the route, trip id and firm as parameters; its rows
                // supply EYLEM, EV_OKUL, ISIM and ID.
                COMPLEX_OGRECILER[] ogrenciler = base.GetCustomEntities<COMPLEX_OGRECILER>(
                    new CreaParameter("@GUZERGAH_ID", guzergahId),
                    new CreaParameter("@YOLCULUK_ID", yolculukId),
                    new CreaParameter("@LS_FIRMA_ID", LsSession.LS_FIRMA_ID)
                );

                if (ogrenciler != null && ogrenciler.Length > 0)
                {
                    for (int i = 0; i < ogrenciler.Length; i++)
                    {
                        CUSTOM_SERVISIN_OGRENCILERI result = new CUSTOM_SERVISIN_OGRENCILERI();
                        result.EYLEM = ogrenciler[i].EYLEM;
                        // A null EV_OKUL becomes -1.
                        result.EV_OKUL = !ogrenciler[i].EV_OKUL.HasValue ? -1 : ogrenciler[i].EV_OKUL.Value;
                        result.OGRENCI = ogrenciler[i].ISIM;
                        result.OGRENCI_ID = ogrenciler[i].ID;
                        // MESAFE, EV and OKUL are fixed values for every student and are not
                        // computed here.
                        result.MESAFE = 0;
                        result.EV = 1;
                        result.OKUL = 1;
                        List<COMPLEX_OGRENCI_ADRESLERI> adresler = new List<COMPLEX_OGRENCI_ADRESLERI>();
                        // Runs one query per student. Only points with EV_OKUL 0 are returned,
                        // which SaveVarislarAdreslerKayit produces from 'INDI' with 0 or 'BINDI'
                        // with 1.
                        OKUL_VARISLAR[] adres = base.GetEntities<OKUL_VARISLAR>("OGRENCI_ID=@OGRENCI_ID AND EV_OKUL = 0",
                            new CreaParameter("OGRENCI_ID", ogrenciler[i].ID));

                        if (adres != null && adres.Length > 0)
                        {
                            for (int j = 0; j < adres.Length; j++)
                            {
                                COMPLEX_OGRENCI_ADRESLERI adr = new COMPLEX_OGRENCI_ADRESLERI();
                                adr.ADRES_ADI = adres[j].ADI;
                                adr.ADRES_ID = adres[j].ID;
                                // BILDIRIM starts at 0 for each address.
                                adr.BILDIRIM = 0;
                                // Missing coordinates become 0.
                                adr.BOYLAM = !adres[j].BOYLAM.HasValue ? 0 : adres[j].BOYLAM;
                                adr.ENLEM = !adres[j].ENLEM.HasValue ? 0 : adres[j].ENLEM;

                                // Each address gets the fixed MESAFE 750, while the student
                                // entry's own MESAFE stays 0.
                                adr.MESAFE = 750;
                                adresler.Add(adr);
                            }
                        }
                        // Students with no addresses still get an entry, with an empty ADRESLER
                        // array.
                        result.ADRESLER = adresler.ToArray();
                        list.Add(result);
                    }
                }

                return list.ToArray();
            }
            catch (Exception)
            {
                throw;
            }
        }        

        /// <summary>
        /// Writes the RESMI column of one student. Unlike most methods here, it reports failure by
        /// returning false instead of throwing. It returns true even when no row has that ID, since
        /// the affected-row count is not checked.
        /// </summary>
        public bool SaveOgrenciResim(int ogrenciId, string resim)
        {
            try
            {
                Db.ExecuteNonQuery("UPDATE OGRENCI SET RESMI = @RESMI WHERE ID = @ID",
                    new CreaParameter("RESMI", resim),
                     new CreaParameter("ID", ogrenciId));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sets ISLEM = 1 on a trip's OGRENCI_SERVIS_EYLEM rows: all of them when ogrenciId is
        /// null, otherwise only that student's. GetServisAraciOgrencileri's query looks at ISLEM
        /// when choosing the route's trip. Returns true; errors propagate unchanged.
        /// </summary>
        public bool SetOgrenciIslemTamamlandi(int? ogrenciId, string yolculukId)
        {
            try
            {
                if (ogrenciId == null)
                {
                    Db.ExecuteNonQuery("UPDATE OGRENCI_SERVIS_EYLEM SET ISLEM = 1 WHERE YOLCULUK_ID = @YOLCULUK_ID ",
                    new CreaParameter("YOLCULUK_ID", yolculukId));
                }
                else
                {
                    Db.ExecuteNonQuery("UPDATE OGRENCI_SERVIS_EYLEM SET ISLEM = 1 WHERE YOLCULUK_ID = @YOLCULUK_ID AND OGRENCI_ID = @OGRENCI_ID",
                        new CreaParameter("OGRENCI_ID", ogrenciId),
                        new CreaParameter("YOLCULUK_ID", yolculukId));
                }
                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sends a message, at most once per trip, saying that the vehicle is near a named address,
        /// in two stages. First, the student's own VELI_EMAIL and VELI_GSM are used when the
        /// OGRENCI flag for evOkul 0 or 1 is set. Then each linked contact whose active settings
        /// include 'EVE DONUS SERVIS YAKLASTI' is handled for evOkul 0. Each send is logged in
        /// VELI_BILDIRIM, and that log is what stops repeats. Any exception, including a missing
        /// student, makes the method return false.
        /// </summary>
        public bool SetEvAdresiYakinlasti(int ogrenciId, int adresId, string adresAdi, string yolculukId, int evOkul)
        {
            try
            {
                // [0] throws when no OGRENCI has this ID; the outer catch turns that into false.
                OGRENCI ogrenci = base.GetEntities<OGRENCI>("ID = @ID", new CreaParameter("ID", ogrenciId))[0];

                //Eve Dönüş Servis Yaklaştı
                if (ogrenci.EVE_DONUS_SERVIS_YAKLASTI == 1 && evOkul == 0)
                {
                    bool bildirimGonderildimi = false;

                    // Repeat check: a non-cancelled VELI_BILDIRIM row for this student and trip
                    // with AYAR_ID 0 and VELI_ID equal to the student ID counts as already sent.
                    // The rows written below use exactly those values, so a second call for the
                    // same trip sends nothing. If the student has neither VELI_EMAIL nor VELI_GSM,
                    // no row is written and every call checks again.
                    DbDataReader dr = Db.GetDataReader(@"
                            SELECT
                            V.ID
                            FROM VELI_BILDIRIM AS V
                            WHERE 
                            V.IPTAL_TARIHI IS NULL
                            AND V.OGRENCI_ID = @OGRENCI_ID
                            AND V.YOLCULUK_ID = @YOLCULUK_ID
                            AND V.AYAR_ID = @AYAR_ID
                            AND V.VELI_ID = @VELI_ID 
                                                    ",
                                                    new CreaParameter("OGRENCI_ID", ogrenci.ID),
                                                    new CreaParameter("YOLCULUK_ID", yolculukId),
                                                    new CreaParameter("AYAR_ID", 0),
                                                    new CreaParameter("VELI_ID", ogrenci.ID));

                    if (dr.Read())
                    {
                        bildirimGonderildimi = true;
                    }
                    dr.Close();
                    Db.CloseConnection();
                    if (!bildirimGonderildimi)
                    {
                        string mesaj = "Merhaba Servis " + adresAdi + " Adresine Gelmek Üzere";

                        // Each channel is used only when its value on the student row is
                        // non-empty.
                        if (!String.IsNullOrEmpty(ogrenci.VELI_EMAIL))
                        {
                            List<string> mailAdres = new List<string>();
                            mailAdres.Add(ogrenci.VELI_EMAIL);
                            MailGonder mg = new MailGonder();
                            mg.msj = mesaj;
                            mg.konu = "Ixdetec Servis Takip Sistemi";
                            mg.mailAdres = mailAdres.ToArray();
                            mg.fileName = null;
                            // mailGonder runs on a new thread, so this method does not wait for
                            // it. A failure to start the thread is swallowed and the log row is
                            // written anyway.
                            System.Threading.ThreadStart ts = new System.Threading.ThreadStart(mg.mailGonder);
                            System.Threading.Thread th;
                            try
                            {
                                th = new System.Threading.Thread(ts);
                                th.Start();
                            }
                            catch
                            {
                            }

                            // Log row with SONUC -1 and AYARLAR_BILDIRIM_ID -1. Its AYAR_ID 0 and
                            // VELI_ID equal to the student ID are what the repeat check above
                            // matches.
                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                            {
                                AYAR_ID = 0,
                                ID = 0,
                                IPTAL_TARIHI = null,
                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                MESAJ = mesaj,
                                OGRENCI_ID = ogrenciId,
                                TARIH = DateTime.Now,
                                VELI_ID = ogrenciId,
                                YOLCULUK_ID = yolculukId,
                                SONUC = -1,
                                AYARLAR_BILDIRIM_ID = -1
                            });
                        }

                        // A non-empty VELI_GSM gets both a MesajPaneli.smsGonder send and a
                        // SesliArama.sesliAra call, each on its own thread and each logged with
                        // its own VELI_BILDIRIM row.
                        if (!String.IsNullOrEmpty(ogrenci.VELI_GSM))
                        {

                            MesajPaneli mp = new MesajPaneli();
                            mp.msj = mesaj;
                            mp.number1 = ogrenci.VELI_GSM;
                            System.Threading.ThreadStart ts = new System.Threading.ThreadStart(mp.smsGonder);
                            System.Threading.Thread th;
                            try
                            {
                                th = new System.Threading.Thread(ts);
                                th.Start();
                            }
                            catch
                            {
                            }

                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                            {
                                AYAR_ID = 0,
                                ID = 0,
                                IPTAL_TARIHI = null,
                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                MESAJ = mesaj,
                                OGRENCI_ID = ogrenciId,
                                TARIH = DateTime.Now,
                                VELI_ID = ogrenciId,
                                YOLCULUK_ID = yolculukId,
                                SONUC = -1,
                                AYARLAR_BILDIRIM_ID = -1
                            });

                            SesliArama sa = new SesliArama();
                            sa.msj = mesaj;
                            sa.number = ogrenci.VELI_GSM;
                            System.Threading.ThreadStart tsSesliArama = new System.Threading.ThreadStart(sa.sesliAra);
                            System.Threading.Thread thSesliArama;
                            try
                            {
                                thSesliArama = new System.Threading.Thread(tsSesliArama);
                                thSesliArama.Start();
                            }
                            catch
                            {
                            }

                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                            {
                                AYAR_ID = 0,
                                ID = 0,
                                IPTAL_TARIHI = null,
                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                MESAJ = mesaj,
                                OGRENCI_ID = ogrenciId,
                                TARIH = DateTime.Now,
                                VELI_ID = ogrenciId,
                                YOLCULUK_ID = yolculukId,
                                SONUC = -1,
                                AYARLAR_BILDIRIM_ID = -1
                            });
                        }
                    }
                }

                //Okula Gidiş Servis Yaklaştı
                if (ogrenci.OKULA_GIDIS_SERVIS_YAKLASTI == 1 && evOkul == 1)
                {
                    bool bildirimGonderildimi = false;

                    // Same steps as the evOkul 0 block, gated by OKULA_GIDIS_SERVIS_YAKLASTI
                    // instead. Both blocks use AYAR_ID 0 in their repeat check, so a row logged by
                    // either one for the trip also blocks the other.
                    DbDataReader dr = Db.GetDataReader(@"
                            SELECT
                            V.ID
                            FROM VELI_BILDIRIM AS V
                            WHERE 
                            V.IPTAL_TARIHI IS NULL
                            AND V.OGRENCI_ID = @OGRENCI_ID
                            AND V.YOLCULUK_ID = @YOLCULUK_ID
                            AND V.AYAR_ID = @AYAR_ID
                            AND V.VELI_ID = @VELI_ID 
                                                    ",
                                                    new CreaParameter("OGRENCI_ID", ogrenci.ID),
                                                    new CreaParameter("YOLCULUK_ID", yolculukId),
                                                    new CreaParameter("AYAR_ID", 0),
                                                    new CreaParameter("VELI_ID", ogrenci.ID));

                    if (dr.Read())
                    {
                        bildirimGonderildimi = true;
                    }
                    dr.Close();
                    Db.CloseConnection();
                    if (!bildirimGonderildimi)
                    {
                        string mesaj = "Merhaba Servis " + adresAdi + " Adresine Gelmek Üzere";

                        if (!String.IsNullOrEmpty(ogrenci.VELI_EMAIL))
                        {
                            List<string> mailAdres = new List<string>();
                            mailAdres.Add(ogrenci.VELI_EMAIL);
                            MailGonder mg = new MailGonder();
                            mg.msj = mesaj;
                            mg.konu = "Ixdetec Servis Takip Sistemi";
                            mg.mailAdres = mailAdres.ToArray();
                            mg.fileName = null;
                            System.Threading.ThreadStart ts = new System.Threading.ThreadStart(mg.mailGonder);
                            System.Threading.Thread th;
                            try
                            {
                                th = new System.Threading.Thread(ts);
                                th.Start();
                            }
                            catch
                            {
                            }

                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                            {
                                AYAR_ID = 0,
                                ID = 0,
                                IPTAL_TARIHI = null,
                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                MESAJ = mesaj,
                                OGRENCI_ID = ogrenciId,
                                TARIH = DateTime.Now,
                                VELI_ID = ogrenciId,
                                YOLCULUK_ID = yolculukId,
                                SONUC = -1,
                                AYARLAR_BILDIRIM_ID = -1
                            });
                        }

                        if (!String.IsNullOrEmpty(ogrenci.VELI_GSM))
                        {

                            MesajPaneli mp = new MesajPaneli();
                            mp.msj = mesaj;
                            mp.number1 = ogrenci.VELI_GSM;
                            System.Threading.ThreadStart ts = new System.Threading.ThreadStart(mp.smsGonder);
                            System.Threading.Thread th;
                            try
                            {
                                th = new System.Threading.Thread(ts);
                                th.Start();
                            }
                            catch
                            {
                            }

                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                            {
                                AYAR_ID = 0,
                                ID = 0,
                                IPTAL_TARIHI = null,
                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                MESAJ = mesaj,
                                OGRENCI_ID = ogrenciId,
                                TARIH = DateTime.Now,
                                VELI_ID = ogrenciId,
                                YOLCULUK_ID = yolculukId,
                                SONUC = -1,
                                AYARLAR_BILDIRIM_ID = -1
                            });

                            SesliArama sa = new SesliArama();
                            sa.msj = mesaj;
                            sa.number = ogrenci.VELI_GSM;
                            System.Threading.ThreadStart tsSesliArama = new System.Threading.ThreadStart(sa.sesliAra);
                            System.Threading.Thread thSesliArama;
                            try
                            {
                                thSesliArama = new System.Threading.Thread(tsSesliArama);
                                thSesliArama.Start();
                            }
                            catch
                            {
                            }

                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                            {
                                AYAR_ID = 0,
                                ID = 0,
                                IPTAL_TARIHI = null,
                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                MESAJ = mesaj,
                                OGRENCI_ID = ogrenciId,
                                TARIH = DateTime.Now,
                                VELI_ID = ogrenciId,
                                YOLCULUK_ID = yolculukId,
                                SONUC = -1,
                                AYARLAR_BILDIRIM_ID = -1
                            });
                        }
                    }
                }

                // Second stage: every OGRENCI_VELI row of the student is handled, each with its
                // VELI_AYARLAR rows that have DEGER = 1.
                OGRENCI_VELI[] veliler = base.GetEntities<OGRENCI_VELI>("OGRENCI_ID = @OGRENCI_ID", new CreaParameter("OGRENCI_ID", ogrenciId));
                if (veliler != null && veliler.Length > 0)
                {
                    for (int i = 0; i < veliler.Length; i++)
                    {
                        VELI_AYARLAR[] veliAyarlari = base.GetEntities<VELI_AYARLAR>("VELI_ID = @VELI_ID AND DEGER = 1", new CreaParameter("VELI_ID", veliler[i].VELI_ID));

                        if (veliAyarlari != null && veliAyarlari.Length > 0)
                        {
                            for (int j = 0; j < veliAyarlari.Length; j++)
                            {
                                bool bildirimGonderildimi = false;

                                // Per-setting repeat check keyed on trip, student, contact and
                                // this setting's AYARLAR_ID.
                                DbDataReader dr = Db.GetDataReader(@"
SELECT
V.ID
FROM VELI_BILDIRIM AS V
WHERE 
V.IPTAL_TARIHI IS NULL
AND V.OGRENCI_ID = @OGRENCI_ID
AND V.YOLCULUK_ID = @YOLCULUK_ID
AND V.AYAR_ID = @AYAR_ID
AND V.VELI_ID = @VELI_ID 
                        ",
                                                        new CreaParameter("OGRENCI_ID", ogrenci.ID),
                                                        new CreaParameter("YOLCULUK_ID", yolculukId),
                                                        new CreaParameter("AYAR_ID", veliAyarlari[j].AYARLAR_ID),
                                                        new CreaParameter("VELI_ID", veliler[i].VELI_ID));

                                if (dr.Read())
                                {
                                    bildirimGonderildimi = true;
                                }
                                dr.Close();
                                Db.CloseConnection();
                                if (!bildirimGonderildimi)
                                {
                                    string gsm = string.Empty;
                                    string mail = string.Empty;
                                    string push = string.Empty;

                                    // Contact values come from LS_KULLANICI by the contact's
                                    // VELI_ID. DBNull columns become empty strings, which are
                                    // still passed on to the sends.
                                    DbDataReader dr2 = Db.GetDataReader("SELECT * FROM IXDETEC.DBO.LS_KULLANICI WHERE ID = @ID", new CreaParameter("ID", veliler[i].VELI_ID));
                                    if (dr2.Read())
                                    {
                                        gsm = dr2["GSM_NO"] == DBNull.Value ? "" : (string)dr2["GSM_NO"];
                                        mail = dr2["EMAIL"] == DBNull.Value ? "" : (string)dr2["EMAIL"];
                                        push = dr2["PUSH_ID_MOBIL"] == DBNull.Value ? "" : (string)dr2["PUSH_ID_MOBIL"];
                                    }
                                    dr2.Close();
                                    Db.CloseConnection();
                                    // Only the 'EVE DONUS SERVIS YAKLASTI' setting with evOkul 0
                                    // leads to a send; every other setting falls through after the
                                    // lookups above.
                                    if (veliAyarlari[j].AYARLAR_ID_REF_ADI == "EVE DONUS SERVIS YAKLASTI" && evOkul == 0)
                                    {
                                        // A second repeat check through GetEntities on the same
                                        // four values; a hit moves on to the next setting.
                                        VELI_BILDIRIM[] gonderilenBildirimler = base.GetEntities<VELI_BILDIRIM>("YOLCULUK_ID = @YOLCULUK_ID AND OGRENCI_ID = @OGRENCI_ID AND VELI_ID = @VELI_ID AND AYAR_ID = @AYAR_ID",
                                            new CreaParameter("YOLCULUK_ID", yolculukId),
                                            new CreaParameter("OGRENCI_ID", ogrenciId),
                                            new CreaParameter("VELI_ID", veliler[i].VELI_ID),
                                            new CreaParameter("AYAR_ID", veliAyarlari[j].AYARLAR_ID));

                                        if (gonderilenBildirimler != null && gonderilenBildirimler.Length > 0)
                                        {
                                            continue;
                                        }

                                        string mesaj = "Merhaba, Servis " + adresAdi + " Adresine Gelmek Üzere";

                                        // Channel selection scans the same settings array again
                                        // for channel entries. A contact with 'EVE DONUS SERVIS
                                        // YAKLASTI' plus 'BILDIRIM SMS' and 'BILDIRIM
                                        // NOTIFICATION' therefore gets two sends and two log rows.
                                        // This loop checks no mail channel.
                                        for (int k = 0; k < veliAyarlari.Length; k++)
                                        {
                                            if (veliAyarlari[k].AYARLAR_ID_REF_ADI == "BILDIRIM SMS")
                                            {
                                                MesajPaneli sms = new MesajPaneli();
                                                sms.msj = mesaj;
                                                sms.number1 = gsm;

                                                try
                                                {
                                                    System.Threading.ThreadStart ts = new System.Threading.ThreadStart(sms.smsGonder);
                                                    System.Threading.Thread th = new System.Threading.Thread(ts);
                                                    th.Start();
                                                }
                                                catch
                                                {
                                                }

                                                // AYAR_ID holds the trigger setting, which is what
                                                // the repeat checks look for; AYARLAR_BILDIRIM_ID
                                                // holds the channel setting.
                                                base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                                                {
                                                    AYAR_ID = veliAyarlari[j].AYARLAR_ID,
                                                    ID = 0,
                                                    IPTAL_TARIHI = null,
                                                    LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                                    MESAJ = mesaj,
                                                    OGRENCI_ID = ogrenciId,
                                                    TARIH = DateTime.Now,
                                                    VELI_ID = veliler[i].VELI_ID,
                                                    YOLCULUK_ID = yolculukId,
                                                    SONUC = -1,
                                                    AYARLAR_BILDIRIM_ID = veliAyarlari[k].AYARLAR_ID
                                                });
                                            }

                                            if (veliAyarlari[k].AYARLAR_ID_REF_ADI == "BILDIRIM NOTIFICATION")
                                            {
                                                // NotificationGonder is called directly, not on a
                                                // new thread, with the contact's PUSH_ID_MOBIL; an
                                                // exception from it reaches the outer catch and the
                                                // method returns false.
                                                OnesignalNotifications notification = new OnesignalNotifications();
                                                notification.NotificationGonder(mesaj, push, "ONESIGNAL_APP_ID", "ONESIGNAL_API_KEY");

                                                base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                                                {
                                                    AYAR_ID = veliAyarlari[j].AYARLAR_ID,
                                                    ID = 0,
                                                    IPTAL_TARIHI = null,
                                                    LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                                    MESAJ = mesaj,
                                                    OGRENCI_ID = ogrenciId,
                                                    TARIH = DateTime.Now,
                                                    VELI_ID = veliler[i].VELI_ID,
                                                    YOLCULUK_ID = yolculukId,
                                                    SONUC = -1,
                                                    AYARLAR_BILDIRIM_ID = veliAyarlari[k].AYARLAR_ID
                                                });
                                            }

                                            if (veliAyarlari[k].AYARLAR_ID_REF_ADI == "BILDIRIM SESLI ARAMA")
                                            {
                                                // A non-empty or empty gsm is passed on as read; the
                                                // call runs on its own thread and is logged like the
                                                // other channels.
                                                SesliArama sa = new SesliArama();
                                                sa.msj = mesaj;
                                                sa.number = gsm;

                                                System.Threading.ThreadStart ts = new System.Threading.ThreadStart(sa.sesliAra);
                                                System.Threading.Thread th = new System.Threading.Thread(ts);
                                                th.Start();

                                                base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                                                {
                                                    AYAR_ID = veliAyarlari[j].AYARLAR_ID,
                                                    ID = 0,
                                                    IPTAL_TARIHI = null,
                                                    LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                                    MESAJ = mesaj,
                                                    OGRENCI_ID = ogrenciId,
                                                    TARIH = DateTime.Now,
                                                    VELI_ID = veliler[i].VELI_ID,
                                                    YOLCULUK_ID = yolculukId,
                                                    SONUC = -1,
                                                    AYARLAR_BILDIRIM_ID = veliAyarlari[k].AYARLAR_ID
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The end is reached with true whether or not anything was sent.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Starts the notifications for one event about to be saved and logs each in VELI_BILDIRIM.
        /// Stage one uses the student's own VELI_EMAIL and VELI_GSM when the OGRENCI flag for the
        /// event's EV_OKUL and EYLEM pair is 1. Stage two goes through each linked contact's
        /// VELI_AYARLAR settings with DEGER = 1. Only stage two checks the log for earlier sends,
        /// so stage one sends again every time a matching event is saved. Exceptions are rethrown
        /// to the caller, which rolls back.
        /// </summary>
        private bool VeliBildirim(OGRENCI_SERVIS_EYLEM data)
        {
            try
            {
                // Contacts are read before the student; [0] throws when the student row is
                // missing, which aborts the caller's save.
                OGRENCI_VELI[] veliler = base.GetEntities<OGRENCI_VELI>("OGRENCI_ID = @OGRENCI_ID", new CreaParameter("OGRENCI_ID", data.OGRENCI_ID));
                OGRENCI ogrenci = base.GetEntities<OGRENCI>("ID = @ID", new CreaParameter("ID", data.OGRENCI_ID))[0];

                // The else-if chain picks at most one of six combinations, each gated by its own
                // OGRENCI flag: EV_OKUL 1 with 'BINDI', 'INDI' or 'GELMEDI', then EV_OKUL 0 with
                // the same three. Example: EV_OKUL 0 and 'INDI' with EVE_DONUS_SERVISTEN_INDI 1
                // reaches the fifth branch; with that flag 0, no branch runs. An EV_OKUL of -1
                // matches none.
                if (ogrenci.OKULA_GIDIS_SERVISE_BILDI == 1 && data.EV_OKUL == 1 && data.EYLEM == "BINDI")
                {
                    // The message begins with the student's ADI and SOYADI.
                    string mesaj = ogrenci.ADI + " " + ogrenci.SOYADI + " Güvenli bir şekilde servise bindi, Okula gidiyor";
                    if (!String.IsNullOrEmpty(ogrenci.VELI_EMAIL))
                    {
                        List<string> mailAdres = new List<string>();
                        mailAdres.Add(ogrenci.VELI_EMAIL);
                        MailGonder mg = new MailGonder();
                        mg.msj = mesaj;
                        mg.konu = "Ixdetec Servis Takip Sistemi";
                        mg.mailAdres = mailAdres.ToArray();
                        mg.fileName = null;
                        // Each send runs on its own thread; a failure to start it is swallowed and
                        // the log row is still written.
                        System.Threading.ThreadStart ts = new System.Threading.ThreadStart(mg.mailGonder);
                        System.Threading.Thread th;
                        try
                        {
                            th = new System.Threading.Thread(ts);
                            th.Start();
                        }
                        catch
                        {
                        }


                        // Stage-one rows use AYAR_ID -1 and VELI_ID equal to the student ID.
                        // SetEvAdresiYakinlasti's check, which looks for AYAR_ID 0, does not match
                        // them.
                        base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                        {
                            AYAR_ID = -1,
                            ID = 0,
                            IPTAL_TARIHI = null,
                            LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                            MESAJ = mesaj,
                            OGRENCI_ID = ogrenci.ID,
                            TARIH = DateTime.Now,
                            VELI_ID = ogrenci.ID,
                            YOLCULUK_ID = data.YOLCULUK_ID,
                            SONUC = -1,
                            AYARLAR_BILDIRIM_ID = -1
                        });
                    }
                    // SMS follows mail independently, so a student with both values gets two sends
                    // and two log rows.
                    if (!String.IsNullOrEmpty(ogrenci.VELI_GSM))
                    {
                        MesajPaneli sms = new MesajPaneli();
                        sms.msj = mesaj;
                        sms.number1 = ogrenci.VELI_GSM;

                        try
                        {
                            System.Threading.ThreadStart ts = new System.Threading.ThreadStart(sms.smsGonder);
                            System.Threading.Thread th = new System.Threading.Thread(ts);
                            th.Start();
                        }
                        catch
                        {
                        }

                        base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                        {
                            AYAR_ID = -1,
                            ID = 0,
                            IPTAL_TARIHI = null,
                            LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                            MESAJ = mesaj,
                            OGRENCI_ID = ogrenci.ID,
                            TARIH = DateTime.Now,
                            VELI_ID = ogrenci.ID,
                            YOLCULUK_ID = data.YOLCULUK_ID,
                            SONUC = -1,
                            AYARLAR_BILDIRIM_ID = -1
                        });
                    }
                }
                else if (ogrenci.OKULA_GIDIS_SERVISTEN_INDI == 1 && data.EV_OKUL == 1 && data.EYLEM == "INDI")
                {
                    // EV_OKUL 1 with 'INDI': same mail-then-SMS pattern and log values as the
                    // branch above.
                    string mesaj = ogrenci.ADI + " " + ogrenci.SOYADI + " Güvenli bir şekilde servisten indi, Okula vardı";
                    if (!String.IsNullOrEmpty(ogrenci.VELI_EMAIL))
                    {
                        List<string> mailAdres = new List<string>();
                        mailAdres.Add(ogrenci.VELI_EMAIL);
                        MailGonder mg = new MailGonder();
                        mg.msj = mesaj;
                        mg.konu = "Ixdetec Servis Takip Sistemi";
                        mg.mailAdres = mailAdres.ToArray();
                        mg.fileName = null;
                        System.Threading.ThreadStart ts = new System.Threading.ThreadStart(mg.mailGonder);
                        System.Threading.Thread th;
                        try
                        {
                            th = new System.Threading.Thread(ts);
                            th.Start();
                        }
                        catch
                        {
                        }

                        base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                        {
                            AYAR_ID = -1,
                            ID = 0,
                            IPTAL_TARIHI = null,
                            LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                            MESAJ = mesaj,
                            OGRENCI_ID = ogrenci.ID,
                            TARIH = DateTime.Now,
                            VELI_ID = ogrenci.ID,
                            YOLCULUK_ID = data.YOLCULUK_ID,
                            SONUC = -1,
                            AYARLAR_BILDIRIM_ID = -1
                        });
                    }
                    if (!String.IsNullOrEmpty(ogrenci.VELI_GSM))
                    {
                        MesajPaneli sms = new MesajPaneli();
                        sms.msj = mesaj;
                        sms.number1 = ogrenci.VELI_GSM;

                        try
                        {
                            System.Threading.ThreadStart ts = new System.Threading.ThreadStart(sms.smsGonder);
                            System.Threading.Thread th = new System.Threading.Thread(ts);
                            th.Start();
                        }
                        catch
                        {
                        }

                        base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                        {
                            AYAR_ID = -1,
                            ID = 0,
                            IPTAL_TARIHI = null,
                            LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                            MESAJ = mesaj,
                            OGRENCI_ID = ogrenci.ID,
                            TARIH = DateTime.Now,
                            VELI_ID = ogrenci.ID,
                            YOLCULUK_ID = data.YOLCULUK_ID,
                            SONUC = -1,
                            AYARLAR_BILDIRIM_ID = -1
                        });
                    }
                }
                else if (ogrenci.OKULA_GIDIS_GELMEDI == 1 && data.EV_OKUL == 1 && data.EYLEM == "GELMEDI")
                {
                    // EV_OKUL 1 with 'GELMEDI', gated by OKULA_GIDIS_GELMEDI.
                    string mesaj = ogrenci.ADI + " " + ogrenci.SOYADI + " Okula gitmedi";
                    if (!String.IsNullOrEmpty(ogrenci.VELI_EMAIL))
                    {
                        List<string> mailAdres = new List<string>();
                        mailAdres.Add(ogrenci.VELI_EMAIL);
                        MailGonder mg = new MailGonder();
                        mg.msj = mesaj;
                        mg.konu = "Ixdetec Servis Takip Sistemi";
                        mg.mailAdres = mailAdres.ToArray();
                        mg.fileName = null;
                        System.Threading.ThreadStart ts = new System.Threading.ThreadStart(mg.mailGonder);
                        System.Threading.Thread th;
                        try
                        {
                            th = new System.Threading.Thread(ts);
                            th.Start();
                        }
                        catch
                        {
                        }

                        base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                        {
                            AYAR_ID = -1,
                            ID = 0,
                            IPTAL_TARIHI = null,
                            LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                            MESAJ = mesaj,
                            OGRENCI_ID = ogrenci.ID,
                            TARIH = DateTime.Now,
                            VELI_ID = ogrenci.ID,
                            YOLCULUK_ID = data.YOLCULUK_ID,
                            SONUC = -1,
                            AYARLAR_BILDIRIM_ID = -1
                        });
                    }
                    if (!String.IsNullOrEmpty(ogrenci.VELI_GSM))
                    {
                        MesajPaneli sms = new MesajPaneli();
                        sms.msj = mesaj;
                        sms.number1 = ogrenci.VELI_GSM;

                        try
                        {
                            System.Threading.ThreadStart ts = new System.Threading.ThreadStart(sms.smsGonder);
                            System.Threading.Thread th = new System.Threading.Thread(ts);
                            th.Start();
                        }
                        catch
                        {
                        }

                        base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                        {
                            AYAR_ID = -1,
                            ID = 0,
                            IPTAL_TARIHI = null,
                            LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                            MESAJ = mesaj,
                            OGRENCI_ID = ogrenci.ID,
                            TARIH = DateTime.Now,
                            VELI_ID = ogrenci.ID,
                            YOLCULUK_ID = data.YOLCULUK_ID,
                            SONUC = -1,
                            AYARLAR_BILDIRIM_ID = -1
                        });
                    }
                }
                else if (ogrenci.EVE_DONUS_SERVISE_BILDI == 1 && data.EV_OKUL == 0 && data.EYLEM == "BINDI")
                {
                    // EV_OKUL 0 with 'BINDI', gated by EVE_DONUS_SERVISE_BINDI.
                    string mesaj = ogrenci.ADI + " " + ogrenci.SOYADI + " Güvenli bir şekilde servise bindi, Eve geliyor";
                    if (!String.IsNullOrEmpty(ogrenci.VELI_EMAIL))
                    {
                        List<string> mailAdres = new List<string>();
                        mailAdres.Add(ogrenci.VELI_EMAIL);
                        MailGonder mg = new MailGonder();
                        mg.msj = mesaj;
                        mg.konu = "Ixdetec Servis Takip Sistemi";
                        mg.mailAdres = mailAdres.ToArray();
                        mg.fileName = null;
                        System.Threading.ThreadStart ts = new System.Threading.ThreadStart(mg.mailGonder);
                        System.Threading.Thread th;
                        try
                        {
                            th = new System.Threading.Thread(ts);
                            th.Start();
                        }
                        catch
                        {
                        }

                        base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                        {
                            AYAR_ID = -1,
                            ID = 0,
                            IPTAL_TARIHI = null,
                            LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                            MESAJ = mesaj,
                            OGRENCI_ID = ogrenci.ID,
                            TARIH = DateTime.Now,
                            VELI_ID = ogrenci.ID,
                            YOLCULUK_ID = data.YOLCULUK_ID,
                            SONUC = -1,
                            AYARLAR_BILDIRIM_ID = -1
                        });
                    }
                    if (!String.IsNullOrEmpty(ogrenci.VELI_GSM))
                    {
                        MesajPaneli sms = new MesajPaneli();
                        sms.msj = mesaj;
                        sms.number1 = ogrenci.VELI_GSM;

                        try
                        {
                            System.Threading.ThreadStart ts = new System.Threading.ThreadStart(sms.smsGonder);
                            System.Threading.Thread th = new System.Threading.Thread(ts);
                            th.Start();
                        }
                        catch
                        {
                        }

                        base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                        {
                            AYAR_ID = -1,
                            ID = 0,
                            IPTAL_TARIHI = null,
                            LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                            MESAJ = mesaj,
                            OGRENCI_ID = ogrenci.ID,
                            TARIH = DateTime.Now,
                            VELI_ID = ogrenci.ID,
                            YOLCULUK_ID = data.YOLCULUK_ID,
                            SONUC = -1,
                            AYARLAR_BILDIRIM_ID = -1
                        });
                    }
                }
                else if (ogrenci.EVE_DONUS_SERVISTEN_INDI == 1 && data.EV_OKUL == 0 && data.EYLEM == "INDI")
                {
                    // EV_OKUL 0 with 'INDI', gated by EVE_DONUS_SERVISTEN_INDI.
                    string mesaj = ogrenci.ADI + " " + ogrenci.SOYADI + " Güvenli bir şekilde servisten indi, Eve vardı";
                    if (!String.IsNullOrEmpty(ogrenci.VELI_EMAIL))
                    {
                        List<string> mailAdres = new List<string>();
                        mailAdres.Add(ogrenci.VELI_EMAIL);
                        MailGonder mg = new MailGonder();
                        mg.msj = mesaj;
                        mg.konu = "Ixdetec Servis Takip Sistemi";
                        mg.mailAdres = mailAdres.ToArray();
                        mg.fileName = null;
                        System.Threading.ThreadStart ts = new System.Threading.ThreadStart(mg.mailGonder);
                        System.Threading.Thread th;
                        try
                        {
                            th = new System.Threading.Thread(ts);
                            th.Start();
                        }
                        catch
                        {
                        }

                        base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                        {
                            AYAR_ID = -1,
                            ID = 0,
                            IPTAL_TARIHI = null,
                            LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                            MESAJ = mesaj,
                            OGRENCI_ID = ogrenci.ID,
                            TARIH = DateTime.Now,
                            VELI_ID = ogrenci.ID,
                            YOLCULUK_ID = data.YOLCULUK_ID,
                            SONUC = -1,
                            AYARLAR_BILDIRIM_ID = -1
                        });
                    }
                    if (!String.IsNullOrEmpty(ogrenci.VELI_GSM))
                    {
                        MesajPaneli sms = new MesajPaneli();
                        sms.msj = mesaj;
                        sms.number1 = ogrenci.VELI_GSM;

                        try
                        {                            
                            System.Threading.ThreadStart ts = new System.Threading.ThreadStart(sms.smsGonder);
                            System.Threading.Thread th = new System.Threading.Thread(ts);
                            th.Start();
                        }
                        catch
                        {
                        }

                        base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                        {
                            AYAR_ID = -1,
                            ID = 0,
                            IPTAL_TARIHI = null,
                            LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                            MESAJ = mesaj,
                            OGRENCI_ID = ogrenci.ID,
                            TARIH = DateTime.Now,
                            VELI_ID = ogrenci.ID,
                            YOLCULUK_ID = data.YOLCULUK_ID,
                            SONUC = -1,
                            AYARLAR_BILDIRIM_ID = -1
                        });
                    }
                }
                else if (ogrenci.EVE_DONUS_GELMEDI == 1 && data.EV_OKUL == 0 && data.EYLEM == "GELMEDI")
                {
                    // EV_OKUL 0 with 'GELMEDI', gated by EVE_DONUS_GELMEDI.
                    string mesaj = ogrenci.ADI + " " + ogrenci.SOYADI + " Eve gelmedi";
                    if (!String.IsNullOrEmpty(ogrenci.VELI_EMAIL))
                    {
                        List<string> mailAdres = new List<string>();
                        mailAdres.Add(ogrenci.VELI_EMAIL);
                        MailGonder mg = new MailGonder();
                        mg.msj = mesaj;
                        mg.konu = "Ixdetec Servis Takip Sistemi";
                        mg.mailAdres = mailAdres.ToArray();
                        mg.fileName = null;
                        System.Threading.ThreadStart ts = new System.Threading.ThreadStart(mg.mailGonder);
                        System.Threading.Thread th;
                        try
                        {
                            th = new System.Threading.Thread(ts);
                            th.Start();
                        }
                        catch
                        {
                        }

                        base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                        {
                            AYAR_ID = -1,
                            ID = 0,
                            IPTAL_TARIHI = null,
                            LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                            MESAJ = mesaj,
                            OGRENCI_ID = ogrenci.ID,
                            TARIH = DateTime.Now,
                            VELI_ID = ogrenci.ID,
                            YOLCULUK_ID = data.YOLCULUK_ID,
                            SONUC = -1,
                            AYARLAR_BILDIRIM_ID = -1
                        });
                    }
                    if (!String.IsNullOrEmpty(ogrenci.VELI_GSM))
                    {
                        MesajPaneli sms = new MesajPaneli();
                        sms.msj = mesaj;
                        sms.number1 = ogrenci.VELI_GSM;

                        try
                        {
                            System.Threading.ThreadStart ts = new System.Threading.ThreadStart(sms.smsGonder);
                            System.Threading.Thread th = new System.Threading.Thread(ts);
                            th.Start();
                        }
                        catch
                        {
                        }

                        base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                        {
                            AYAR_ID = -1,
                            ID = 0,
                            IPTAL_TARIHI = null,
                            LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                            MESAJ = mesaj,
                            OGRENCI_ID = ogrenci.ID,
                            TARIH = DateTime.Now,
                            VELI_ID = ogrenci.ID,
                            YOLCULUK_ID = data.YOLCULUK_ID,
                            SONUC = -1,
                            AYARLAR_BILDIRIM_ID = -1
                        });
                    }
                }
                
                // Stage two runs whether or not stage one sent anything.
                if (veliler != null && veliler.Length > 0)
                {
                    for (int i = 0; i < veliler.Length; i++)
                    {                        
                        // Only settings with DEGER = 1 are active. The same array holds both
                        // trigger settings, such as 'OKULA GIDIS SERVISE BINDI', and channel
                        // settings: 'BILDIRIM MAIL', 'BILDIRIM SMS' and 'BILDIRIM NOTIFICATION'.
                        VELI_AYARLAR[] veliAyarlari = base.GetEntities<VELI_AYARLAR>("VELI_ID = @VELI_ID AND DEGER = 1", new CreaParameter("VELI_ID", veliler[i].VELI_ID));
                        
                        if (veliAyarlari != null && veliAyarlari.Length > 0)
                        {                            
                            for (int j = 0; j < veliAyarlari.Length; j++)
                            {
                                string gsm = string.Empty;
                                string mail = string.Empty;
                                string push = string.Empty;

                                // The contact's GSM_NO, EMAIL and PUSH_ID_MOBIL are read for each
                                // setting, before it is known whether that setting triggers
                                // anything; DBNull gives an empty string.
                                DbDataReader dr = Db.GetDataReader("SELECT * FROM IXDETEC.DBO.LS_KULLANICI WHERE ID = @ID", new CreaParameter("ID", veliler[i].VELI_ID));
                                if (dr.Read())
                                {
                                    gsm = dr["GSM_NO"] == DBNull.Value ? "" : (string)dr["GSM_NO"];
                                    mail = dr["EMAIL"] == DBNull.Value ? "" : (string)dr["EMAIL"];
                                    push = dr["PUSH_ID_MOBIL"] == DBNull.Value ? "" : (string)dr["PUSH_ID_MOBIL"];
                                }
                                dr.Close();
                                Db.CloseConnection();

                                //OKUL GIDIS SERVISE BINDI
                                if (veliAyarlari[j].AYARLAR_ID_REF_ADI == "OKULA GIDIS SERVISE BINDI" && data.EV_OKUL == 1 && data.EYLEM == "BINDI")
                                {
                                    // A trigger setting matches only with its EV_OKUL and EYLEM
                                    // pair. The log is then checked for trip, student, contact and
                                    // trigger id, and a hit skips to the next setting via
                                    // continue. Example: a second 'BINDI' save in the same trip
                                    // for the same contact finds the first row and sends nothing.
                                    VELI_BILDIRIM[] gonderilenBildirimler = base.GetEntities<VELI_BILDIRIM>("YOLCULUK_ID = @YOLCULUK_ID AND OGRENCI_ID = @OGRENCI_ID AND VELI_ID = @VELI_ID AND AYAR_ID = @AYAR_ID",
                                        new CreaParameter("YOLCULUK_ID", data.YOLCULUK_ID),
                                        new CreaParameter("OGRENCI_ID", data.OGRENCI_ID),
                                        new CreaParameter("VELI_ID", veliler[i].VELI_ID),
                                        new CreaParameter("AYAR_ID", veliAyarlari[j].AYARLAR_ID));

                                    if (gonderilenBildirimler != null && gonderilenBildirimler.Length > 0)
                                    {
                                        continue;
                                    }

                                    string mesaj = ogrenci.ADI + " " + ogrenci.SOYADI + " Güvenli bir şekilde servise bindi, Okula gidiyor";
                                    
                                    // The settings array is scanned again for channel entries.
                                    // Each enabled channel produces one send and one log row, with
                                    // AYAR_ID as the trigger and AYARLAR_BILDIRIM_ID as the
                                    // channel. Example: mail and SMS enabled with notification off
                                    // gives two sends and two rows.
                                    for (int k = 0; k < veliAyarlari.Length; k++)
                                    {
                                        if (veliAyarlari[k].AYARLAR_ID_REF_ADI == "BILDIRIM MAIL")
                                        {
                                            List<string> mailAdres = new List<string>();
                                            // The address comes from LS_KULLANICI, not from the
                                            // student's VELI_EMAIL used in stage one.
                                            mailAdres.Add(mail);
                                            MailGonder mg = new MailGonder();
                                            mg.msj = mesaj;
                                            mg.konu = "Ixdetec Servis Takip Sistemi";
                                            mg.mailAdres = mailAdres.ToArray();
                                            mg.fileName = null;
                                            System.Threading.ThreadStart ts = new System.Threading.ThreadStart(mg.mailGonder);
                                            System.Threading.Thread th;
                                            try
                                            {
                                                th = new System.Threading.Thread(ts);
                                                th.Start();
                                            }
                                            catch
                                            {
                                            }

                                            // VELI_ID is taken from the channel setting. It holds
                                            // the same contact id, because the settings were read
                                            // by that VELI_ID, so the repeat check above finds
                                            // this row.
                                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                                            {
                                                AYAR_ID = veliAyarlari[j].AYARLAR_ID,
                                                ID = 0,
                                                IPTAL_TARIHI = null,
                                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                                MESAJ = mesaj,
                                                OGRENCI_ID = ogrenci.ID,
                                                TARIH = DateTime.Now,
                                                VELI_ID = veliAyarlari[k].VELI_ID,
                                                YOLCULUK_ID = data.YOLCULUK_ID,
                                                SONUC = -1,
                                                AYARLAR_BILDIRIM_ID = veliAyarlari[k].AYARLAR_ID
                                            });
                                        }

                                        if (veliAyarlari[k].AYARLAR_ID_REF_ADI == "BILDIRIM SMS")
                                        {
                                            MesajPaneli sms = new MesajPaneli();
                                            sms.msj = mesaj;
                                            sms.number1 = gsm;

                                            try
                                            {
                                                System.Threading.ThreadStart ts = new System.Threading.ThreadStart(sms.smsGonder);
                                                System.Threading.Thread th = new System.Threading.Thread(ts);
                                                th.Start();
                                            }
                                            catch
                                            {
                                            }

                                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                                            {
                                                AYAR_ID = veliAyarlari[j].AYARLAR_ID,
                                                ID = 0,
                                                IPTAL_TARIHI = null,
                                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                                MESAJ = mesaj,
                                                OGRENCI_ID = ogrenci.ID,
                                                TARIH = DateTime.Now,
                                                VELI_ID = veliAyarlari[k].VELI_ID,
                                                YOLCULUK_ID = data.YOLCULUK_ID,
                                                SONUC = -1,
                                                AYARLAR_BILDIRIM_ID = veliAyarlari[k].AYARLAR_ID
                                            });
                                        }

                                        if (veliAyarlari[k].AYARLAR_ID_REF_ADI == "BILDIRIM NOTIFICATION")
                                        {
                                            OnesignalNotifications notification = new OnesignalNotifications();
                                            // The push goes out directly on this thread to the
                                            // contact's PUSH_ID_MOBIL.
                                            notification.NotificationGonder(mesaj, push, "ONESIGNAL_APP_ID", "ONESIGNAL_API_KEY");

                                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                                            {
                                                AYAR_ID = veliAyarlari[j].AYARLAR_ID,
                                                ID = 0,
                                                IPTAL_TARIHI = null,
                                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                                MESAJ = mesaj,
                                                OGRENCI_ID = ogrenci.ID,
                                                TARIH = DateTime.Now,
                                                VELI_ID = veliAyarlari[k].VELI_ID,
                                                YOLCULUK_ID = data.YOLCULUK_ID,
                                                SONUC = -1,
                                                AYARLAR_BILDIRIM_ID = veliAyarlari[k].AYARLAR_ID
                                            });
                                        }
                                    }
                                }
                                //Okula Gidişte Öğrenci Servisten İndi
                                else if (veliAyarlari[j].AYARLAR_ID_REF_ADI == "OKULA GIDIS SERVISTEN INDI" && data.EV_OKUL == 1 && data.EYLEM == "INDI")
                                {
                                    // EV_OKUL 1 with 'INDI': same check, channel scan and logging
                                    // as the branch above.
                                    VELI_BILDIRIM[] gonderilenBildirimler = base.GetEntities<VELI_BILDIRIM>("YOLCULUK_ID = @YOLCULUK_ID AND OGRENCI_ID = @OGRENCI_ID AND VELI_ID = @VELI_ID AND AYAR_ID = @AYAR_ID",
                                        new CreaParameter("YOLCULUK_ID", data.YOLCULUK_ID),
                                        new CreaParameter("OGRENCI_ID", data.OGRENCI_ID),
                                        new CreaParameter("VELI_ID", veliler[i].VELI_ID),
                                        new CreaParameter("AYAR_ID", veliAyarlari[j].AYARLAR_ID));

                                    if (gonderilenBildirimler != null && gonderilenBildirimler.Length > 0)
                                    {
                                        continue;
                                    }

                                    string mesaj = ogrenci.ADI + " " + ogrenci.SOYADI + " Güvenli bir şekilde servisten indi, Okula vardı";

                                    for (int k = 0; k < veliAyarlari.Length; k++)
                                    {
                                        if (veliAyarlari[k].AYARLAR_ID_REF_ADI == "BILDIRIM MAIL")
                                        {
                                            List<string> mailAdres = new List<string>();
                                            mailAdres.Add(mail);
                                            MailGonder mg = new MailGonder();
                                            mg.msj = mesaj;
                                            mg.konu = "Ixdetec Servis Takip Sistemi";
                                            mg.mailAdres = mailAdres.ToArray();
                                            mg.fileName = null;
                                            System.Threading.ThreadStart ts = new System.Threading.ThreadStart(mg.mailGonder);
                                            System.Threading.Thread th;
                                            try
                                            {
                                                th = new System.Threading.Thread(ts);
                                                th.Start();
                                            }
                                            catch
                                            {
                                            }

                                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                                            {
                                                AYAR_ID = veliAyarlari[j].AYARLAR_ID,
                                                ID = 0,
                                                IPTAL_TARIHI = null,
                                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                                MESAJ = mesaj,
                                                OGRENCI_ID = ogrenci.ID,
                                                TARIH = DateTime.Now,
                                                VELI_ID = veliAyarlari[k].VELI_ID,
                                                YOLCULUK_ID = data.YOLCULUK_ID,
                                                SONUC = -1,
                                                AYARLAR_BILDIRIM_ID = veliAyarlari[k].AYARLAR_ID
                                            });
                                        }

                                        if (veliAyarlari[k].AYARLAR_ID_REF_ADI == "BILDIRIM SMS")
                                        {
                                            MesajPaneli sms = new MesajPaneli();
                                            sms.msj = mesaj;
                                            sms.number1 = gsm;

                                            try
                                            {
                                                System.Threading.ThreadStart ts = new System.Threading.ThreadStart(sms.smsGonder);
                                                System.Threading.Thread th = new System.Threading.Thread(ts);
                                                th.Start();
                                            }
                                            catch
                                            {
                                            }

                                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                                            {
                                                AYAR_ID = veliAyarlari[j].AYARLAR_ID,
                                                ID = 0,
                                                IPTAL_TARIHI = null,
                                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                                MESAJ = mesaj,
                                                OGRENCI_ID = ogrenci.ID,
                                                TARIH = DateTime.Now,
                                                VELI_ID = veliler[i].VELI_ID,
                                                YOLCULUK_ID = data.YOLCULUK_ID,
                                                SONUC = -1,
                                                AYARLAR_BILDIRIM_ID = veliAyarlari[k].AYARLAR_ID
                                            });
                                        }                                            

                                        if (veliAyarlari[k].AYARLAR_ID_REF_ADI == "BILDIRIM NOTIFICATION")
                                        {
                                            OnesignalNotifications notification = new OnesignalNotifications();
                                            notification.NotificationGonder(mesaj, push, "ONESIGNAL_APP_ID", "ONESIGNAL_API_KEY");

                                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                                            {
                                                AYAR_ID = veliAyarlari[j].AYARLAR_ID,
                                                ID = 0,
                                                IPTAL_TARIHI = null,
                                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                                MESAJ = mesaj,
                                                OGRENCI_ID = ogrenci.ID,
                                                TARIH = DateTime.Now,
                                                VELI_ID = veliAyarlari[k].VELI_ID,
                                                YOLCULUK_ID = data.YOLCULUK_ID,
                                                SONUC = -1,
                                                AYARLAR_BILDIRIM_ID = veliAyarlari[k].AYARLAR_ID
                                            });
                                        }
                                    }                                        
                                }                                    
                                else if (veliAyarlari[j].AYARLAR_ID_REF_ADI == "OKULA GITMEDI" && data.EV_OKUL == 1 && data.EYLEM == "GELMEDI")
                                {
                                    // 'OKULA GITMEDI' pairs with EV_OKUL 1 and 'GELMEDI'.
                                    VELI_BILDIRIM[] gonderilenBildirimler = base.GetEntities<VELI_BILDIRIM>("YOLCULUK_ID = @YOLCULUK_ID AND OGRENCI_ID = @OGRENCI_ID AND VELI_ID = @VELI_ID AND AYAR_ID = @AYAR_ID",
                                        new CreaParameter("YOLCULUK_ID", data.YOLCULUK_ID),
                                        new CreaParameter("OGRENCI_ID", data.OGRENCI_ID),
                                        new CreaParameter("VELI_ID", veliler[i].VELI_ID),
                                        new CreaParameter("AYAR_ID", veliAyarlari[j].AYARLAR_ID));

                                    if (gonderilenBildirimler != null && gonderilenBildirimler.Length > 0)
                                    {
                                        continue;
                                    }

                                    string mesaj = ogrenci.ADI + " " + ogrenci.SOYADI + " Okula gitmedi";

                                    for (int k = 0; k < veliAyarlari.Length; k++)
                                    {
                                        if (veliAyarlari[k].AYARLAR_ID_REF_ADI == "BILDIRIM MAIL")
                                        {
                                            List<string> mailAdres = new List<string>();
                                            mailAdres.Add(mail);
                                            MailGonder mg = new MailGonder();
                                            mg.msj = mesaj;
                                            mg.konu = "Ixdetec Servis Takip Sistemi";
                                            mg.mailAdres = mailAdres.ToArray();
                                            mg.fileName = null;
                                            System.Threading.ThreadStart ts = new System.Threading.ThreadStart(mg.mailGonder);
                                            System.Threading.Thread th;
                                            try
                                            {
                                                th = new System.Threading.Thread(ts);
                                                th.Start();
                                            }
                                            catch
                                            {
                                            }

                                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                                            {
                                                AYAR_ID = veliAyarlari[j].AYARLAR_ID,
                                                ID = 0,
                                                IPTAL_TARIHI = null,
                                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                                MESAJ = mesaj,
                                                OGRENCI_ID = ogrenci.ID,
                                                TARIH = DateTime.Now,
                                                VELI_ID = veliAyarlari[k].VELI_ID,
                                                YOLCULUK_ID = data.YOLCULUK_ID,
                                                SONUC = -1,
                                                AYARLAR_BILDIRIM_ID = veliAyarlari[k].AYARLAR_ID
                                            });
                                        }

                                        if (veliAyarlari[k].AYARLAR_ID_REF_ADI == "BILDIRIM SMS")
                                        {
                                            MesajPaneli sms = new MesajPaneli();
                                            sms.msj = mesaj;
                                            sms.number1 = gsm;

                                            try
                                            {
                                                System.Threading.ThreadStart ts = new System.Threading.ThreadStart(sms.smsGonder);
                                                System.Threading.Thread th = new System.Threading.Thread(ts);
                                                th.Start();
                                            }
                                            catch
                                            {
                                            }

                                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                                            {
                                                AYAR_ID = veliAyarlari[j].AYARLAR_ID,
                                                ID = 0,
                                                IPTAL_TARIHI = null,
                                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                                MESAJ = mesaj,
                                                OGRENCI_ID = ogrenci.ID,
                                                TARIH = DateTime.Now,
                                                VELI_ID = veliler[i].VELI_ID,
                                                YOLCULUK_ID = data.YOLCULUK_ID,
                                                SONUC = -1,
                                                AYARLAR_BILDIRIM_ID = veliAyarlari[k].AYARLAR_ID
                                            });
                                        }                                            

                                        if (veliAyarlari[k].AYARLAR_ID_REF_ADI == "BILDIRIM NOTIFICATION")
                                        {
                                            OnesignalNotifications notification = new OnesignalNotifications();
                                            notification.NotificationGonder(mesaj, push, "ONESIGNAL_APP_ID", "ONESIGNAL_API_KEY");

                                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                                            {
                                                AYAR_ID = veliAyarlari[j].AYARLAR_ID,
                                                ID = 0,
                                                IPTAL_TARIHI = null,
                                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                                MESAJ = mesaj,
                                                OGRENCI_ID = ogrenci.ID,
                                                TARIH = DateTime.Now,
                                                VELI_ID = veliAyarlari[k].VELI_ID,
                                                YOLCULUK_ID = data.YOLCULUK_ID,
                                                SONUC = -1,
                                                AYARLAR_BILDIRIM_ID = veliAyarlari[k].AYARLAR_ID
                                            });
                                        }
                                    }
                                }
                                //Eve Dönüşde Öğrenci Servise Bindi
                                else if (veliAyarlari[j].AYARLAR_ID_REF_ADI == "EVE DONUS SERVISE BINDI" && data.EV_OKUL == 0 && data.EYLEM == "BINDI")
                                {
                                    // 'EVE DONUS SERVISE BINDI' pairs with EV_OKUL 0 and 'BINDI'.
                                    VELI_BILDIRIM[] gonderilenBildirimler = base.GetEntities<VELI_BILDIRIM>("YOLCULUK_ID = @YOLCULUK_ID AND OGRENCI_ID = @OGRENCI_ID AND VELI_ID = @VELI_ID AND AYAR_ID = @AYAR_ID",
                                        new CreaParameter("YOLCULUK_ID", data.YOLCULUK_ID),
                                        new CreaParameter("OGRENCI_ID", data.OGRENCI_ID),
                                        new CreaParameter("VELI_ID", veliler[i].VELI_ID),
                                        new CreaParameter("AYAR_ID", veliAyarlari[j].AYARLAR_ID));

                                    if (gonderilenBildirimler != null && gonderilenBildirimler.Length > 0)
                                    {
                                        continue;
                                    }

                                    string mesaj = ogrenci.ADI + " " + ogrenci.SOYADI + " Güvenli bir şekilde servise bindi, Eve geliyor";

                                    for (int k = 0; k < veliAyarlari.Length; k++)
                                    {
                                        if (veliAyarlari[k].AYARLAR_ID_REF_ADI == "BILDIRIM MAIL")
                                        {
                                            List<string> mailAdres = new List<string>();
                                            mailAdres.Add(mail);
                                            MailGonder mg = new MailGonder();
                                            mg.msj = mesaj;
                                            mg.konu = "Ixdetec Servis Takip Sistemi";
                                            mg.mailAdres = mailAdres.ToArray();
                                            mg.fileName = null;
                                            System.Threading.ThreadStart ts = new System.Threading.ThreadStart(mg.mailGonder);
                                            System.Threading.Thread th;
                                            try
                                            {
                                                th = new System.Threading.Thread(ts);
                                                th.Start();
                                            }
                                            catch
                                            {
                                            }

                                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                                            {
                                                AYAR_ID = veliAyarlari[j].AYARLAR_ID,
                                                ID = 0,
                                                IPTAL_TARIHI = null,
                                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                                MESAJ = mesaj,
                                                OGRENCI_ID = ogrenci.ID,
                                                TARIH = DateTime.Now,
                                                VELI_ID = veliAyarlari[k].VELI_ID,
                                                YOLCULUK_ID = data.YOLCULUK_ID,
                                                SONUC = -1,
                                                AYARLAR_BILDIRIM_ID = veliAyarlari[k].AYARLAR_ID
                                            });
                                        }

                                        if (veliAyarlari[k].AYARLAR_ID_REF_ADI == "BILDIRIM SMS")
                                        {
                                            MesajPaneli sms = new MesajPaneli();
                                            sms.msj = mesaj;
                                            sms.number1 = gsm;

                                            try
                                            {
                                                System.Threading.ThreadStart ts = new System.Threading.ThreadStart(sms.smsGonder);
                                                System.Threading.Thread th = new System.Threading.Thread(ts);
                                                th.Start();
                                            }
                                            catch
                                            {
                                            }

                                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                                            {
                                                AYAR_ID = veliAyarlari[j].AYARLAR_ID,
                                                ID = 0,
                                                IPTAL_TARIHI = null,
                                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                                MESAJ = mesaj,
                                                OGRENCI_ID = ogrenci.ID,
                                                TARIH = DateTime.Now,
                                                VELI_ID = veliler[i].VELI_ID,
                                                YOLCULUK_ID = data.YOLCULUK_ID,
                                                SONUC = -1,
                                                AYARLAR_BILDIRIM_ID = veliAyarlari[k].AYARLAR_ID
                                            });
                                        }                                            

                                        if (veliAyarlari[k].AYARLAR_ID_REF_ADI == "BILDIRIM NOTIFICATION")
                                        {
                                            OnesignalNotifications notification = new OnesignalNotifications();
                                            notification.NotificationGonder(mesaj, push, "ONESIGNAL_APP_ID", "ONESIGNAL_API_KEY");

                                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                                            {
                                                AYAR_ID = veliAyarlari[j].AYARLAR_ID,
                                                ID = 0,
                                                IPTAL_TARIHI = null,
                                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                                MESAJ = mesaj,
                                                OGRENCI_ID = ogrenci.ID,
                                                TARIH = DateTime.Now,
                                                VELI_ID = veliAyarlari[k].VELI_ID,
                                                YOLCULUK_ID = data.YOLCULUK_ID,
                                                SONUC = -1,
                                                AYARLAR_BILDIRIM_ID = veliAyarlari[k].AYARLAR_ID
                                            });
                                        }
                                    }
                                }
                                //Eve Dönüşde Öğrenci Servisten İndi
                                else if (veliAyarlari[j].AYARLAR_ID_REF_ADI == "EVE DONUS SERVISTEN INDI" && data.EV_OKUL == 0 && data.EYLEM == "INDI")
                                {
                                    // 'EVE DONUS SERVISTEN INDI' pairs with EV_OKUL 0 and 'INDI'.
                                    VELI_BILDIRIM[] gonderilenBildirimler = base.GetEntities<VELI_BILDIRIM>("YOLCULUK_ID = @YOLCULUK_ID AND OGRENCI_ID = @OGRENCI_ID AND VELI_ID = @VELI_ID AND AYAR_ID = @AYAR_ID",
                                        new CreaParameter("YOLCULUK_ID", data.YOLCULUK_ID),
                                        new CreaParameter("OGRENCI_ID", data.OGRENCI_ID),
                                        new CreaParameter("VELI_ID", veliler[i].VELI_ID),
                                        new CreaParameter("AYAR_ID", veliAyarlari[j].AYARLAR_ID));

                                    if (gonderilenBildirimler != null && gonderilenBildirimler.Length > 0)
                                    {
                                        continue;
                                    }

                                    string mesaj = ogrenci.ADI + " " + ogrenci.SOYADI + " Güvenli bir şekilde servisten indi, Eve vardı";

                                    for (int k = 0; k < veliAyarlari.Length; k++)
                                    {
                                        if (veliAyarlari[k].AYARLAR_ID_REF_ADI == "BILDIRIM MAIL")
                                        {
                                            List<string> mailAdres = new List<string>();
                                            mailAdres.Add(mail);
                                            MailGonder mg = new MailGonder();
                                            mg.msj = mesaj;
                                            mg.konu = "Ixdetec Servis Takip Sistemi";
                                            mg.mailAdres = mailAdres.ToArray();
                                            mg.fileName = null;
                                            System.Threading.ThreadStart ts = new System.Threading.ThreadStart(mg.mailGonder);
                                            System.Threading.Thread th;
                                            try
                                            {
                                                th = new System.Threading.Thread(ts);
                                                th.Start();
                                            }
                                            catch
                                            {
                                            }

                                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                                            {
                                                AYAR_ID = veliAyarlari[j].AYARLAR_ID,
                                                ID = 0,
                                                IPTAL_TARIHI = null,
                                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                                MESAJ = mesaj,
                                                OGRENCI_ID = ogrenci.ID,
                                                TARIH = DateTime.Now,
                                                VELI_ID = veliAyarlari[k].VELI_ID,
                                                YOLCULUK_ID = data.YOLCULUK_ID,
                                                SONUC = -1,
                                                AYARLAR_BILDIRIM_ID = veliAyarlari[k].AYARLAR_ID
                                            });
                                        }

                                        if (veliAyarlari[k].AYARLAR_ID_REF_ADI == "BILDIRIM SMS")
                                        {
                                            MesajPaneli sms = new MesajPaneli();
                                            sms.msj = mesaj;
                                            sms.number1 = gsm;

                                            try
                                            {
                                                System.Threading.ThreadStart ts = new System.Threading.ThreadStart(sms.smsGonder);
                                                System.Threading.Thread th = new System.Threading.Thread(ts);
                                                th.Start();
                                            }
                                            catch
                                            {
                                            }

                                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                                            {
                                                AYAR_ID = veliAyarlari[j].AYARLAR_ID,
                                                ID = 0,
                                                IPTAL_TARIHI = null,
                                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                                MESAJ = mesaj,
                                                OGRENCI_ID = ogrenci.ID,
                                                TARIH = DateTime.Now,
                                                VELI_ID = veliler[i].VELI_ID,
                                                YOLCULUK_ID = data.YOLCULUK_ID,
                                                SONUC = -1,
                                                AYARLAR_BILDIRIM_ID = veliAyarlari[k].AYARLAR_ID
                                            });
                                        }                                            

                                        if (veliAyarlari[k].AYARLAR_ID_REF_ADI == "BILDIRIM NOTIFICATION")
                                        {
                                            OnesignalNotifications notification = new OnesignalNotifications();
                                            notification.NotificationGonder(mesaj, push, "ONESIGNAL_APP_ID", "ONESIGNAL_API_KEY");

                                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                                            {
                                                AYAR_ID = veliAyarlari[j].AYARLAR_ID,
                                                ID = 0,
                                                IPTAL_TARIHI = null,
                                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                                MESAJ = mesaj,
                                                OGRENCI_ID = ogrenci.ID,
                                                TARIH = DateTime.Now,
                                                VELI_ID = veliAyarlari[k].VELI_ID,
                                                YOLCULUK_ID = data.YOLCULUK_ID,
                                                SONUC = -1,
                                                AYARLAR_BILDIRIM_ID = veliAyarlari[k].AYARLAR_ID
                                            });
                                        }
                                    }
                                }                                    
                                //Eve Dönüşde Öğrenci Eve Girmedi
                                else if (veliAyarlari[j].AYARLAR_ID_REF_ADI == "EVE GELMEDI" && data.EV_OKUL == 0 && data.EYLEM == "GELMEDI")
                                {
                                    // 'EVE GELMEDI' pairs with EV_OKUL 0 and 'GELMEDI'. A setting
                                    // whose name matches none of the six triggers, such as a
                                    // channel entry, sends nothing at this level.
                                    VELI_BILDIRIM[] gonderilenBildirimler = base.GetEntities<VELI_BILDIRIM>("YOLCULUK_ID = @YOLCULUK_ID AND OGRENCI_ID = @OGRENCI_ID AND VELI_ID = @VELI_ID AND AYAR_ID = @AYAR_ID",
                                        new CreaParameter("YOLCULUK_ID", data.YOLCULUK_ID),
                                        new CreaParameter("OGRENCI_ID", data.OGRENCI_ID),
                                        new CreaParameter("VELI_ID", veliler[i].VELI_ID),
                                        new CreaParameter("AYAR_ID", veliAyarlari[j].AYARLAR_ID));

                                    if (gonderilenBildirimler != null && gonderilenBildirimler.Length > 0)
                                    {
                                        continue;
                                    }

                                    string mesaj = ogrenci.ADI + " " + ogrenci.SOYADI + " Eve gelmedi";

                                    for (int k = 0; k < veliAyarlari.Length; k++)
                                    {
                                        if (veliAyarlari[k].AYARLAR_ID_REF_ADI == "BILDIRIM MAIL")
                                        {
                                            List<string> mailAdres = new List<string>();
                                            mailAdres.Add(mail);
                                            MailGonder mg = new MailGonder();
                                            mg.msj = mesaj;
                                            mg.konu = "Ixdetec Servis Takip Sistemi";
                                            mg.mailAdres = mailAdres.ToArray();
                                            mg.fileName = null;
                                            System.Threading.ThreadStart ts = new System.Threading.ThreadStart(mg.mailGonder);
                                            System.Threading.Thread th;
                                            try
                                            {
                                                th = new System.Threading.Thread(ts);
                                                th.Start();
                                            }
                                            catch
                                            {
                                            }

                                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                                            {
                                                AYAR_ID = veliAyarlari[j].AYARLAR_ID,
                                                ID = 0,
                                                IPTAL_TARIHI = null,
                                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                                MESAJ = mesaj,
                                                OGRENCI_ID = ogrenci.ID,
                                                TARIH = DateTime.Now,
                                                VELI_ID = veliAyarlari[k].VELI_ID,
                                                YOLCULUK_ID = data.YOLCULUK_ID,
                                                SONUC = -1,
                                                AYARLAR_BILDIRIM_ID = veliAyarlari[k].AYARLAR_ID
                                            });
                                        }

                                        if (veliAyarlari[k].AYARLAR_ID_REF_ADI == "BILDIRIM SMS")
                                        {
                                            MesajPaneli sms = new MesajPaneli();
                                            sms.msj = mesaj;
                                            sms.number1 = gsm;

                                            try
                                            {
                                                System.Threading.ThreadStart ts = new System.Threading.ThreadStart(sms.smsGonder);
                                                System.Threading.Thread th = new System.Threading.Thread(ts);
                                                th.Start();
                                            }
                                            catch
                                            {
                                            }

                                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                                            {
                                                AYAR_ID = veliAyarlari[j].AYARLAR_ID,
                                                ID = 0,
                                                IPTAL_TARIHI = null,
                                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                                MESAJ = mesaj,
                                                OGRENCI_ID = ogrenci.ID,
                                                TARIH = DateTime.Now,
                                                VELI_ID = veliler[i].VELI_ID,
                                                YOLCULUK_ID = data.YOLCULUK_ID,
                                                SONUC = -1,
                                                AYARLAR_BILDIRIM_ID = veliAyarlari[k].AYARLAR_ID
                                            });
                                        }                                            

                                        if (veliAyarlari[k].AYARLAR_ID_REF_ADI == "BILDIRIM NOTIFICATION")
                                        {
                                            OnesignalNotifications notification = new OnesignalNotifications();
                                            notification.NotificationGonder(mesaj, push, "ONESIGNAL_APP_ID", "ONESIGNAL_API_KEY");

                                            base.SaveEntity<VELI_BILDIRIM>(new VELI_BILDIRIM
                                            {
                                                AYAR_ID = veliAyarlari[j].AYARLAR_ID,
                                                ID = 0,
                                                IPTAL_TARIHI = null,
                                                LS_FIRMA_ID = LsSession.LS_FIRMA_ID,
                                                MESAJ = mesaj,
                                                OGRENCI_ID = ogrenci.ID,
                                                TARIH = DateTime.Now,
                                                VELI_ID = veliAyarlari[k].VELI_ID,
                                                YOLCULUK_ID = data.YOLCULUK_ID,
                                                SONUC = -1,
                                                AYARLAR_BILDIRIM_ID = veliAyarlari[k].AYARLAR_ID
                                            });
                                        }
                                    }
                                }                                    
                            }
                        }
                    }
                }

                // Returns true once both stages finish; this method never returns false, and
                // failures are thrown instead.
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Cancels a whole trip by stamping IPTAL_TARIHI on all its events with the server time.
        /// GetServisAraciOgrencileri ignores cancelled rows, so the route's next lookup starts a
        /// new trip unless other non-cancelled events of the route still qualify. Returns true;
        /// errors propagate unchanged.
        /// </summary>
        public bool SetYolculukReset(string yolculukId)
        {
            try
            {
                Db.ExecuteNonQuery("UPDATE OGRENCI_SERVIS_EYLEM SET IPTAL_TARIHI = GETDATE() WHERE YOLCULUK_ID = @YOLCULUK_ID ",
                    new CreaParameter("YOLCULUK_ID", yolculukId));
                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the COMPLEX_MSJ rows the custom query gives for a tablet id. Failures are
        /// wrapped as DATABASE errors with the same message text the event save uses.
        /// </summary>
        public COMPLEX_MSJ[] GetMsj(int tabletNo)
        {
            try
            {
                return base.GetCustomEntities<COMPLEX_MSJ>(new CreaParameter("@TABLET_ID", tabletNo));
            }
            catch (Exception exc)
            {
                throw base.CreateException(exc, EHataTipi.DATABASE, "Öğrenci servis eylem kaydedilemedi", true);
            }
        }

        /// <summary>
        /// Records that a tablet read a message by inserting a MESAJ_OKUNDU row with the server
        /// time and the session firm. Each call inserts a new row, so reading a message twice
        /// leaves two rows. Errors propagate unchanged.
        /// </summary>
        public bool SetMsjOkundu(int tabletNo, int msjId)
        {
            try
            {
                Db.ExecuteNonQuery("INSERT INTO MESAJ_OKUNDU(MSJ_ID, TABLET_ID, TARIH, LS_FIRMA_ID) VALUES(@MSJ_ID, @TABLET_ID, GETDATE(), @LS_FIRMA_ID)",
                    new CreaParameter("MSJ_ID", msjId), new CreaParameter("TABLET_ID", tabletNo), new CreaParameter("LS_FIRMA_ID", LsSession.LS_FIRMA_ID));
                return true;
            }
            catch
            {
                throw;
            }
        }
    }
}
