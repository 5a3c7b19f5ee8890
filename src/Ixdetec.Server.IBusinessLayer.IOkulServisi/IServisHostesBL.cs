/*
 * Contract returning an array of OGRENCI_SERVIS_EYLEM records for a given hostesId.
 */
using Ixdetec.Server.DataClasses.OkulServisi;

namespace Ixdetec.Server.IBusinessLayer.IOkulServisi
{
    public interface IServisHostesBL
    {
        OGRENCI_SERVIS_EYLEM[] GetHostesYolculukKontrol(int hostesId);
    }
}
