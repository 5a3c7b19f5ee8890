/*
 * Drives one journey through the business layer and prints each step. Under a session for user
 * HostesId, it finds the vehicle and first route of tablet TABLET-0001, loads that route's journey
 * and students, and saves a BINDI action for the first student plus the vehicle position. A second
 * session for VeliId then reads the map, and the outbox lines added since start are printed.
 */
#region

using System;
using System.IO;
using System.Linq;
using CreatechFramework.BLBase.ServerToolkit;
using CreatechFramework.CommonClasses;
using Ixdetec.Server.BusinessLayer.OkulServisi;
using Ixdetec.Server.DataClasses.OkulServisi;

#endregion

namespace Ornek
{
    /// <summary>
    /// Tabletin ve veli uygulamasının servis katmanının yaptığını yapar: ornek.sql'deki verilerle bir yolculuk başlatır
    /// </summary>
    public class Program
    {
        private const int HostesId = 1;
        private const int VeliId = 2;

        public static void Main()
        {
            // Counts the outbox lines before any call, or 0 when the file is absent, so the final
            // loop can skip them.
            int outboxSatiri = File.Exists(Outbox.Dosya) ? File.ReadAllLines(Outbox.Dosya).Length : 0;
            LsSession hostes = new LsSession { LS_FIRMA_ID = 1, KULLANICI_ID = HostesId };

            TABLET_SABITLER tablet = new TabletBL(hostes).GetTabletSabitler("TABLET-0001");
            // Only the first route is used, and an empty GUZERGAHLAR throws
            // IndexOutOfRangeException here.
            int guzergahId = tablet.GUZERGAHLAR[0].GUZERGAH_ID;
            Console.WriteLine("Tablet TABLET-0001: servis " + tablet.SERVIS_ARACI_ID + ", güzergah " + guzergahId);

            ServisAraciBL servis = new ServisAraciBL(hostes);
            COMPLEX_SERVISIN_OGRENCILERI yolculuk = servis.GetServisAraciOgrencileri(guzergahId);
            Console.WriteLine("Yolculuk " + yolculuk.YOLCULUK_ID + " (" + yolculuk.YOLCULUK_DURUMU + ")");
            foreach (CUSTOM_SERVISIN_OGRENCILERI ogrenci in yolculuk.OGRENCILER)
            {
                Console.WriteLine("  " + ogrenci.OGRENCI + ": " + String.Join(", ", ogrenci.ADRESLER.Select(x => x.ADRES_ADI + " (" + x.ENLEM + ", " + x.BOYLAM + ")")));
            }

            // Takes the first student, so OGRENCILER must hold at least one entry.
            CUSTOM_SERVISIN_OGRENCILERI ali = yolculuk.OGRENCILER[0];
            COMPLEX_OGRENCI_EYLEM_KAYIT kayit = servis.SaveOgrenciServisEylem(new OGRENCI_SERVIS_EYLEM
            {
                YOLCULUK_ID = yolculuk.YOLCULUK_ID,
                OGRENCI_ID = ali.OGRENCI_ID,
                HOSTES_ID = HostesId,
                SERVIS_ARACI_ID = tablet.SERVIS_ARACI_ID,
                GUZERGAH_ID = guzergahId,
                EYLEM = "BINDI",
                EV_OKUL = 1,
                ENLEM = 40.9905,
                BOYLAM = 29.0302,
                ISLEM_TARIHI = DateTime.Now,
                LS_FIRMA_ID = hostes.LS_FIRMA_ID
            });
            Console.WriteLine(ali.OGRENCI + " BINDI: ADRES = " + kayit.ADRES + ", KAYIT = " + kayit.KAYIT);
            // Sends the same coordinates, route and journey id as the action above, and the 1
            // matches its EV_OKUL value.
            servis.SaveServisAraciKonum(tablet.SERVIS_ARACI_ID, 40.9905, 29.0302, guzergahId, 1, yolculuk.YOLCULUK_ID);

            Console.WriteLine("Velinin haritası:");
            // Uses its own session with KULLANICI_ID set to VeliId in the same firm 1, not the
            // HostesId session.
            foreach (COMPLEX_VELI_HARITA yer in new VeliBL(new LsSession { LS_FIRMA_ID = 1, KULLANICI_ID = VeliId }).GetVeliHarita(VeliId))
            {
                // A SERVIS_ARACI_ID of 0 prints the point alone, and any other value appends the
                // student names.
                Console.WriteLine("  " + yer.ADI + " (" + yer.ENLEM + ", " + yer.BOYLAM + ")" + (yer.SERVIS_ARACI_ID == 0 ? "" : " servis, taşıdığı: " + String.Join(", ", yer.OGRENCILER)));
            }

            Outbox.Bekle();
            Console.WriteLine("Giden mesajlar (" + Outbox.Dosya + "):");
            // Skips the lines counted at start: with 5 lines before and 8 now, only the last 3
            // print.
            foreach (string satir in File.ReadAllLines(Outbox.Dosya).Skip(outboxSatiri))
            {
                Console.WriteLine("  " + satir);
            }
        }
    }
}
