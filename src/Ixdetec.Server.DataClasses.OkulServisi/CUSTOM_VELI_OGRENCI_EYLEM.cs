/*
 * A student with an action text, a trip direction and an action time; the last two are nullable,
 * so a row can lack them.
 */
using System;

namespace Ixdetec.Server.DataClasses.OkulServisi
{
    public class CUSTOM_VELI_OGRENCI_EYLEM
    {
        public int OGRENCI_ID { get; set; }
        public string OGRENCI { get; set; }
        public string EYLEM { get; set; }
        public int? EV_OKUL { get; set; }
        public DateTime? ISLEM_TARIHI { get; set; }
    }
}
