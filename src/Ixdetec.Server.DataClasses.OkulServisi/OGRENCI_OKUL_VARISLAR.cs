/*
 * Row that carries an OKUL_VARISLAR_ID and a BILDIRIM_ID for a nullable OGRENCI_ID, with a
 * nullable IPTAL_TARIHI.
 */
using System;

namespace Ixdetec.Server.DataClasses.OkulServisi
{
    public class OGRENCI_OKUL_VARISLAR
    {
        public int ID { get; set; }
        public int? OGRENCI_ID { get; set; }
        public int OKUL_VARISLAR_ID { get; set; }
        public int BILDIRIM_ID { get; set; }
        public DateTime? IPTAL_TARIHI { get; set; }
        public int LS_FIRMA_ID { get; set; }
    }
}
