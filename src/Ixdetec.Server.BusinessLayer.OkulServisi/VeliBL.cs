/*
 * Serves the parent-facing side of the school service system. It reads a parent's student action
 * list, settings, map points and address notification choices, and it saves settings, parent
 * records and notification picks. It also handles account cancellation, password reset by SMS and
 * password change on the LS_KULLANICI table. Several methods read through raw readers that they
 * close, together with the connection, before the next query. Saves stamp LS_FIRMA_ID from the
 * session. Writes that touch more than one row run in a transaction that is rolled back on
 * failure. Every public method wraps any exception through CreateException with a method-specific
 * message.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Security.Cryptography;
using CreatechFramework.BLBase;
using CreatechFramework.BLBase.ServerToolkit;
using CreatechFramework.CommonClasses;
using CreatechFramework.IDatabase;
using Ixdetec.Server.DataClasses.OkulServisi;
using Ixdetec.Server.IBusinessLayer.IOkulServisi;

#endregion

namespace Ixdetec.Server.BusinessLayer.OkulServisi
{
    public class VeliBL : BusinessLayerBase, IVeliBL
    {
        public VeliBL(LsSession session)
            : base(session)
        {
        }

        public VeliBL(LsSession session, ICreatechDatabase db)
            : base(session, db)
        {
        }

        /// <summary>
        /// Veli'nin öğrencileriyle ilgili eylem listesini doldurur
        /// </summary>
        public CUSTOM_VELI_OGRENCI_EYLEM[] GetVeliOgrenciEylemListesi(int veliId)
        {
            try
            {
                // Only the parent id is passed, as @VELI_ID; the selection itself comes from the
                // custom entity query behind CUSTOM_VELI_OGRENCI_EYLEM.
                return GetCustomEntities<CUSTOM_VELI_OGRENCI_EYLEM>(new CreaParameter("@VELI_ID", veliId));
            }
            catch (Exception ex)
            {
                throw CreateException(ex, EHataTipi.Bilgi, "Veli öğrenci eylem listelenemedi. Listeleme işlemi sırasında hata oluştu.", true);
            }
        }

        public AYARLAR[] GetAyarlar()
        {
            try
            {
                // Passes no filter and no parameters, so the result is not narrowed by parent or
                // firm here.
                return GetEntities<AYARLAR>(null, null);
            }
            catch (Exception ex)
            {
                throw CreateException(ex, EHataTipi.Bilgi, "AYarlar listelenemedi. Listeleme işlemi sırasında hata oluştu.", true);
            }
        }

        public VELI_AYARLAR[] GetVeliAyarlar(int veliId)
        {
            try
            {
                // Returns only the VELI_AYARLAR rows stored for this parent, not the full AYARLAR
                // list; GetVeliAyarlarCustom gives the custom combined view.
                return GetEntities<VELI_AYARLAR>("VELI_ID = @VELI_ID", new CreaParameter("VELI_ID", veliId));
            }
            catch (Exception ex)
            {
                throw CreateException(ex, EHataTipi.Bilgi, "Veli ayarlar listelenemedi. Listeleme işlemi sırasında hata oluştu.", true);
            }
        }

        public CUSTON_VELI_AYAR_LISTESI[] GetVeliAyarlarCustom(int veliId)
        {
            try
            {
                return GetCustomEntities<CUSTON_VELI_AYAR_LISTESI>(new CreaParameter("@VELI_ID", veliId));
            }
            catch (Exception ex)
            {
                throw CreateException(ex, EHataTipi.Bilgi, "Veli ayar custom listelenemedi. Listeleme işlemi sırasında hata oluştu.", true);
            }
        }

        public bool SaveVeliAyarlar(VELI_AYARLAR data)
        {
            try
            {
                // The delete and the insert share one transaction, so a failed save leaves the
                // parent's previous value for this setting in place.
                Db.BeginTransaction();
                // The firm id is stamped before the delete, so the delete only matches rows of the
                // session's firm and the saved row belongs to that firm.
                data.LS_FIRMA_ID = LsSession.LS_FIRMA_ID;

                Db.ExecuteNonQuery("DELETE VELI_AYARLAR WHERE VELI_ID = @VELI_ID AND AYARLAR_ID = @AYARLAR_ID AND LS_FIRMA_ID = @LS_FIRMA_ID",
                    new CreaParameter("@VELI_ID", data.VELI_ID),
                    new CreaParameter("@AYARLAR_ID", data.AYARLAR_ID),
                    new CreaParameter("@LS_FIRMA_ID", data.LS_FIRMA_ID));

                // Deleting any existing row for the same parent, setting and firm first makes this
                // an upsert: after a commit there is at most the one row just saved for that
                // combination.
                SaveEntity(data);
                Db.CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                Db.RollbackTransaction();
                throw CreateException(ex, EHataTipi.Bilgi, "Veli ayarlar kaydedilemedi.", true);
            }
        }

        public bool SaveVeli(SERVIS_HOSTESI_VELI data)
        {
            try
            {
                // The caller's LS_FIRMA_ID is always overwritten with the session firm before
                // saving.
                data.LS_FIRMA_ID = LsSession.LS_FIRMA_ID;
                SaveEntity(data);
                return true;
            }
            catch (Exception ex)
            {
                throw CreateException(ex, EHataTipi.Bilgi, "Servis hostes veli kaydedilemedi.", true);
            }
        }

        /// <summary>
        /// Veli'nin harita ekranı sekmesi için Servisleri ve adresleri getirir
        /// </summary>
        public COMPLEX_VELI_HARITA[] GetVeliHarita(int veliId)
        {
            try
            {
                List<COMPLEX_VELI_HARITA> list = new List<COMPLEX_VELI_HARITA>();

                #region Servis adresleri
                // The first half lists vehicles with a student of this parent whose active action,
                // per fnVeliAktifOgrenciEylem, is 'BINDI', tagged with TOPLU 9. The second half
                // lists school arrival points used by any of the parent's students, with ID 0.
                // UNION also drops rows that are exact duplicates.
                string sql = @"SELECT
                    SA.ID,
                    SA.PLAKA AS ADI,
                    SA.ENLEM,
                    SA.BOYLAM,
                    9 AS TOPLU
                    FROM SERVIS_ARACI AS SA 
                    WHERE SA.IPTAL_TARIHI IS NULL 
                    AND 

                    EXISTS (SELECT 1 FROM dbo.OGRENCI_VELI AS OVE  WHERE (OVE.IPTAL_TARIHI IS NULL) AND (OVE.VELI_ID = @VELI_ID) AND 'BINDI' = dbo.fnVeliAktifOgrenciEylem(@VELI_ID, SA.ID, OVE.OGRENCI_ID))

                    UNION

                    SELECT
                    0 AS ID,
                    OV.ADI,
                    OV.ENLEM,
                    OV.BOYLAM,
                    OV.TOPLU
                    FROM OKUL_VARISLAR AS OV 
                    WHERE OV.IPTAL_TARIHI IS NULL
                    AND EXISTS(SELECT 1 FROM OGRENCI_OKUL_VARISLAR AS OOV WHERE OOV.IPTAL_TARIHI IS NULL AND OOV.OKUL_VARISLAR_ID = OV.ID 
                    AND EXISTS(SELECT
                    1
                    FROM OGRENCI_VELI AS OVE
                    WHERE OVE.IPTAL_TARIHI IS NULL
                    AND OVE.VELI_ID = @VELI_ID 
                    AND OVE.OGRENCI_ID = OOV.OGRENCI_ID))";

                IDataReader dr = Db.GetDataReader(sql, new CreaParameter("@VELI_ID", veliId));
                while (dr.Read())
                {
                    COMPLEX_VELI_HARITA data = new COMPLEX_VELI_HARITA();
                    // Null columns become "" or 0. The casts expect ADI as a string, ENLEM and
                    // BOYLAM as float and TOPLU and ID as int; any other column type throws
                    // InvalidCastException, which is wrapped by the catch.
                    data.ADI = dr["ADI"] == DBNull.Value ? "" : (string)dr["ADI"];
                    data.BOYLAM = dr["BOYLAM"] == DBNull.Value ? 0 : (double)dr["BOYLAM"];
                    data.ENLEM = dr["ENLEM"] == DBNull.Value ? 0 : (double)dr["ENLEM"];
                    data.TOPLU = dr["TOPLU"] == DBNull.Value ? 0 : (int)dr["TOPLU"];
                    // For arrival point rows this is 0, since the query selects a literal 0 as ID.
                    data.SERVIS_ARACI_ID = dr["ID"] == DBNull.Value ? 0 : (int)dr["ID"];
                    list.Add(data);
                }
                // The reader and connection are closed before the per-row queries below open
                // readers of their own.
                dr.Close();
                Db.CloseConnection();
                #endregion

                // This issues one extra query per map row, arrival point rows included. For a
                // parent with 2 vehicles and 1 arrival point, that is 3 name lookups after the
                // first query.
                for (int i = 0; i < list.Count; i++)
                {
                    // Returns "first name last name" of each non-cancelled student of this parent
                    // who is currently 'BINDI' on the given vehicle, using the same function and
                    // test as the vehicle half of the first query.
                    IDataReader dr2 = Db.GetDataReader(@"SELECT
                                            O.ADI + ' ' + O.SOYADI AS OGRENCI_ADI
                                            FROM OGRENCI AS O
                                            WHERE O.IPTAL_TARIHI IS NULL
                                            AND EXISTS (SELECT 
                                            1
                                            FROM SERVIS_ARACI AS SA 
                                            WHERE SA.IPTAL_TARIHI IS NULL 
                                            AND SA.ID = @SERVIS_ARACI_ID
                                            AND EXISTS (SELECT 1 FROM dbo.OGRENCI_VELI AS OVE  WHERE OVE.OGRENCI_ID = O.ID AND (OVE.IPTAL_TARIHI IS NULL) AND (OVE.VELI_ID = @VELI_ID) AND 'BINDI' = dbo.fnVeliAktifOgrenciEylem(@VELI_ID, SA.ID, OVE.OGRENCI_ID)))",
                        new CreaParameter("VELI_ID", veliId), new CreaParameter("SERVIS_ARACI_ID",
                                                              list[i].SERVIS_ARACI_ID));

                    List<string> ogrenciAdi = new List<string>();
                    while (dr2.Read())
                    {
                        ogrenciAdi.Add(dr2["OGRENCI_ADI"] == DBNull.Value ? "" : (string)dr2["OGRENCI_ADI"]);
                    }

                    dr2.Close();
                    Db.CloseConnection();
                    // Each map row gets its own name array; no matching student leaves an empty
                    // array, not null.
                    list[i].OGRENCILER = ogrenciAdi.ToArray();
                }

                return list.ToArray();
            }
            catch (Exception ex)
            {
                throw CreateException(ex, EHataTipi.Bilgi, "Veli harita listelenemedi.", true);
            }
        }

        public COMPLEX_VELI_ADRESLER[] GetVeliAdresler(int veliId)
        {
            try
            {
                List<COMPLEX_VELI_ADRESLER> adresler = new List<COMPLEX_VELI_ADRESLER>();
                // Each result row is one active OGRENCI_OKUL_VARISLAR record. EXISTS keeps a
                // record to one row even if the student has several active links to this parent.
                // The student and destination names come from scalar subqueries.
                string sql = @"SELECT
                    (SELECT O.ADI + ' ' + O.SOYADI FROM OGRENCI AS O WHERE O.ID = OOV.OGRENCI_ID) AS OGRENCI,
                    (SELECT OV.ADI FROM OKUL_VARISLAR AS OV WHERE OV.ID = OOV.OKUL_VARISLAR_ID) AS ADRES,
                    OOV.BILDIRIM_ID,
                    OOV.ID AS OGRENCI_OKUL_VARISLAR_ID
                    FROM OGRENCI_OKUL_VARISLAR AS OOV
                    WHERE OOV.IPTAL_TARIHI IS NULL
                    AND EXISTS (SELECT 1 FROM dbo.OGRENCI_VELI AS OVE  WHERE (OVE.IPTAL_TARIHI IS NULL) AND (OVE.VELI_ID = @VELI_ID) AND OOV.OGRENCI_ID = OVE.OGRENCI_ID)";

                // Null values come back as "" for the texts and 0 for the ids.
                IDataReader dr = Db.GetDataReader(sql, new CreaParameter("@VELI_ID", veliId));
                while (dr.Read())
                {
                    COMPLEX_VELI_ADRESLER data = new COMPLEX_VELI_ADRESLER();
                    data.ADRES = dr["ADRES"] == DBNull.Value ? "" : (string)dr["ADRES"];
                    data.BILDIRIM_ID = dr["BILDIRIM_ID"] == DBNull.Value ? 0 : (int)dr["BILDIRIM_ID"];
                    data.OGRENCI = dr["OGRENCI"] == DBNull.Value ? "" : (string)dr["OGRENCI"];
                    data.OGRENCI_OKUL_VARISLAR_ID = dr["OGRENCI_OKUL_VARISLAR_ID"] == DBNull.Value ? 0 : (int)dr["OGRENCI_OKUL_VARISLAR_ID"];
                    adresler.Add(data);
                }
                dr.Close();
                Db.CloseConnection();
                return adresler.ToArray();
            }
            catch (Exception ex)
            {
                throw CreateException(ex, EHataTipi.Bilgi, "Veli adresler listelenemedi.", true);
            }
        }

        public bool SaveVeliAdreslerBildirimkayit(int ogrenciOkulVarisId, int bildirim)
        {
            try
            {
                // Only the notification choice of that one student-destination row changes; no
                // parent or firm check is made here.
                Db.ExecuteNonQuery("UPDATE OGRENCI_OKUL_VARISLAR SET BILDIRIM_ID = @BILDIRIM_ID WHERE ID = @ID",
                               new CreaParameter("BILDIRIM_ID",bildirim),
                               new CreaParameter("ID",ogrenciOkulVarisId));

                // The affected row count is not checked, so an id that matches no row still
                // returns true.
                return true;
            }
            catch (Exception ex)
            {
                throw CreateException(ex, EHataTipi.Bilgi, "Veli adresler bildirim kaydedilemedi.", true);
            }
        }

        public bool VeliUyelikIptali(int veliId)
        {
            try
            {
                // The user is cancelled by stamping IPTAL_TARIHI with the server time rather than
                // deleting it. The user queries in this class that filter on IPTAL_TARIHI IS NULL
                // then no longer find the account.
                Db.ExecuteNonQuery("UPDATE IXDETEC.DBO.LS_KULLANICI SET IPTAL_TARIHI = GETDATE() WHERE ID = @ID",
                                   new CreaParameter("@ID", veliId));
                return true;
            }
            catch (Exception ex)
            {
                throw CreateException(ex, EHataTipi.Bilgi, "Veli üyelik iptali kaydedilemedi", true);
            }
        }

        public string GetSifremiUnuttum()
        {
            try
            {
                // The password update and the checks that follow share one transaction; if the
                // user has no parent record or no GSM number, the rollback keeps the old password.
                Db.BeginTransaction();
                // Both values come from GuvenliRastgeleSayi(1, 9999), so each lies in 1..9998; the
                // new password is that number's decimal text.
                int islemNumarasi = GuvenliRastgeleSayi(1, 9999);
                int sifre = GuvenliRastgeleSayi(1, 9999);

                // The request counter starts from 0 when NULL, so the first reset stores 1. The
                // reset time, the request number and the new password are written in the same
                // statement.
                Db.ExecuteNonQuery(@"UPDATE IXDETEC.DBO.LS_KULLANICI SET 
                SIFREMI_UNUTTUM_SAYI = ISNULL(SIFREMI_UNUTTUM_SAYI,0) + 1, 
                SIFREMI_UNUTTUM_SON_TARIH = GETDATE(), 
                SIFREMI_UNUTTUM_ISLEM_NUMARASI = @SIFREMI_UNUTTUM_ISLEM_NUMARASI,
                SIFRE = @SIFRE 
                WHERE ID = @ID",
                                   new CreaParameter("SIFREMI_UNUTTUM_ISLEM_NUMARASI", islemNumarasi),
                                   new CreaParameter("SIFRE", sifre),
                                   new CreaParameter("ID", LsSession.KULLANICI_ID));


                // The session user must also exist as a SERVIS_HOSTESI_VELI row for the reset to
                // proceed.
                SERVIS_HOSTESI_VELI[] data = GetEntities<SERVIS_HOSTESI_VELI>("ID = @ID", new CreaParameter("@ID", LsSession.KULLANICI_ID));

                string gsm = string.Empty;
                IDataReader dr = Db.GetDataReader("SELECT GSM_NO FROM IXDETEC.DBO.LS_KULLANICI WHERE ID = @ID", new CreaParameter("ID", LsSession.KULLANICI_ID));
                if (dr.Read())
                {
                    gsm = (dr["GSM_NO"] == DBNull.Value ? "" : (string)dr["GSM_NO"]);
                }
                dr.Close();
                Db.CloseConnection();

                // The transaction is committed only when both the parent record and a non-empty
                // GSM number exist. The SMS carrying the new password is sent after the commit.
                if (data != null && data.Length > 0 && !string.IsNullOrEmpty(gsm))
                {
                    Db.CommitTransaction();
                    new MesajPaneli { msj = "Ixdetec Servis Takip Sistemi yeni şifreniz: " + sifre, number1 = gsm }.smsGonder();
                    return "Şifreniz kayıtlı telefonunuza gönderilmiştir 1";
                }
                // The trailing digits in the returned texts distinguish the success, no-target and
                // exception paths.
                Db.RollbackTransaction();
                return "Hata oluştu lütfen tekrar deneyiniz. 3";
            }
            catch (Exception ex)
            {
                Db.RollbackTransaction();
                throw CreateException(ex, EHataTipi.Bilgi, "Şifremi unuttum hata oluştu 5", true);
            }
        }

        /// <summary>
        /// Returns a uniform value in [minValue, maxValue), so maxValue itself never comes back.
        /// minValue must be below maxValue: equal values give a zero range and the modulo throws
        /// DivideByZeroException.
        /// </summary>
        private static int GuvenliRastgeleSayi(int minValue, int maxValue)
        {
            uint aralik = (uint)(maxValue - minValue);
            // The limit is the largest multiple of the range that fits in a uint. For range 9998:
            // uint.MaxValue % 9998 = 6459, so the limit is 4294960836 = 429582 × 9998. Draws at or
            // above it are redrawn, so every remainder is equally likely.
            uint sinir = uint.MaxValue - uint.MaxValue % aralik;
            byte[] buffer = new byte[4];
            uint deger;
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                do
                {
                    // Four bytes from the cryptographic generator form one uint draw. The loop
                    // repeats only when the draw falls in the top partial block above the limit.
                    rng.GetBytes(buffer);
                    deger = BitConverter.ToUInt32(buffer, 0);
                } while (deger >= sinir);
            }
            // With minValue 1 and range 9998, an accepted draw of 20000 gives 20000 % 9998 = 4, so
            // the result is 5.
            return minValue + (int)(deger % aralik);
        }


        public  string GetSifreDegistir(string eskiSifre, string yeniSifre)
        {
            try
            {
                // Only a non-cancelled account is read, so a cancelled user ends up with an empty
                // stored password and fails the check below.
                IDataReader dr = Db.GetDataReader("SELECT * FROM IXDETEC.DBO.LS_KULLANICI AS SHV WHERE SHV.IPTAL_TARIHI IS NULL AND SHV.ID = @ID", new CreaParameter("ID", LsSession.KULLANICI_ID));
                string sifreDB = string.Empty;
                if (dr.Read())
                {
                    sifreDB = (dr["SIFRE"] == DBNull.Value ? "" : (string)dr["SIFRE"]);
                }
                dr.Close();
                Db.CloseConnection();

                // The old password is compared as plain text with the stored value. An empty
                // stored value is always rejected, even when the given old password is also empty.
                if (string.IsNullOrEmpty(sifreDB) || sifreDB != eskiSifre)
                {
                    return "Eski şifrenizi hatalı girdiniz.";
                }
                // The old password is checked before the length rule. A null yeniSifre throws here
                // and is wrapped by the catch.
                if (yeniSifre.Length < 4)
                {
                    return "Yeni şifreniz en az dört karekter olmalıdır.";
                }
                // There is no transaction here: the update is a single statement on the session
                // user's row.
                Db.ExecuteNonQuery("UPDATE IXDETEC.DBO.LS_KULLANICI SET SIFRE = @SIFRE WHERE ID = @ID",
                                   new CreaParameter("SIFRE", yeniSifre),
                                   new CreaParameter("ID", LsSession.KULLANICI_ID));
                // Callers tell success from the Turkish failure texts above by the exact string
                // "OK".
                return "OK";
            }
            catch (Exception ex)
            {
                throw CreateException(ex, EHataTipi.Bilgi, "Şifremi unuttum hata oluştu", true);
            }
        }
    }
}
