/*
 * Student row holding the name, the route, the parent contact fields, a photo string and eight int
 * flags, each pairing a trip direction with an event. In the tests, setting a flag to 1 together
 * with VELI_GSM makes an SMS for that event go to that number.
 */
using System;

namespace Ixdetec.Server.DataClasses.OkulServisi
{
    public class OGRENCI
    {
        public int ID { get; set; }
        public string ADI { get; set; }
        public string SOYADI { get; set; }
        public int GUZERGAH_ID { get; set; }
        public string VELI_EMAIL { get; set; }
        public string VELI_GSM { get; set; }
        /// <summary>
        /// Holds the photo string exactly as SaveOgrenciResim receives it, as the tests read it
        /// back.
        /// </summary>
        public string RESMI { get; set; }
        public int OKULA_GIDIS_SERVISE_BILDI { get; set; }
        public int OKULA_GIDIS_SERVISTEN_INDI { get; set; }
        public int OKULA_GIDIS_GELMEDI { get; set; }
        public int OKULA_GIDIS_SERVIS_YAKLASTI { get; set; }
        public int EVE_DONUS_SERVISE_BILDI { get; set; }
        public int EVE_DONUS_SERVISTEN_INDI { get; set; }
        public int EVE_DONUS_GELMEDI { get; set; }
        public int EVE_DONUS_SERVIS_YAKLASTI { get; set; }
        public DateTime? IPTAL_TARIHI { get; set; }
        public int LS_FIRMA_ID { get; set; }
    }
}
