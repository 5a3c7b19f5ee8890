/*
 * One tablet message as GetMsj returns it: its id, text and date.
 */
using System;

namespace Ixdetec.Server.DataClasses.OkulServisi
{
    public class COMPLEX_MSJ
    {
        public int ID { get; set; }
        public string MESAJ { get; set; }
        public DateTime TARIH { get; set; }
    }
}
