/*
 * Row with ADI, nullable ENLEM and BOYLAM, EV_OKUL, TOPLU, OGRENCI_ID and EYLEM. It shares several
 * field names with COMPLEX_VELI_HARITA, but its coordinates here may be null.
 */
using System;

namespace Ixdetec.Server.DataClasses.OkulServisi
{
    public class OKUL_VARISLAR
    {
        public int ID { get; set; }
        public string ADI { get; set; }
        public double? ENLEM { get; set; }
        public double? BOYLAM { get; set; }
        public int EV_OKUL { get; set; }
        public int TOPLU { get; set; }
        public int OGRENCI_ID { get; set; }
        public string EYLEM { get; set; }
        public DateTime? IPTAL_TARIHI { get; set; }
        public int LS_FIRMA_ID { get; set; }
    }
}
