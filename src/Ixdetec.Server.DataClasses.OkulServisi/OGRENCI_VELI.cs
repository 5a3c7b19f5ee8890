/*
 * Links a student to a parent user; the test fixture links only its first student.
 */
using System;

namespace Ixdetec.Server.DataClasses.OkulServisi
{
    public class OGRENCI_VELI
    {
        public int ID { get; set; }
        public int OGRENCI_ID { get; set; }
        public int VELI_ID { get; set; }
        public DateTime? IPTAL_TARIHI { get; set; }
    }
}
