/*
 * Calls for the bus side. They list buses, load a route's students for a trip, record one
 * student's action or a whole-bus arrival, and store bus locations, stops and photos. They also
 * mark actions done, report an approaching home stop, reset a trip, and read and mark messages per
 * tablet number. A trip is named by the same string yolculukId across these calls.
 */
using Ixdetec.Server.DataClasses.OkulServisi;

namespace Ixdetec.Server.IBusinessLayer.IOkulServisi
{
    public interface IServisAraciBL
    {
        SERVIS_ARACI[] GetServisAraclari();
        COMPLEX_SERVISIN_OGRENCILERI GetServisAraciOgrencileri(int guzergahId);
        COMPLEX_OGRENCI_EYLEM_KAYIT SaveOgrenciServisEylem(OGRENCI_SERVIS_EYLEM data);
        COMPLEX_OGRENCI_EYLEM_KAYIT SaveTopluVaris(string yolculukId, double enlem, double boylam, int guzergahId, int hataKontrol);
        OGRENCI_SERVIS_EYLEM[] GetOgrenciServisEylemKontrol(string yolculukId, int ogrenciId, int hostesId, int servisId, int guzergahId, string eylem);
        bool SaveServisAraciKonum(int servisAraciId, double enlem, double boylam, int guzergahId, int evOkul, string yolculukId);
        bool SaveVarislarAdreslerKayit(OKUL_VARISLAR data);
        CUSTOM_SERVISIN_OGRENCILERI[] GetServisAracindakiOgrenciler(string yolculukId, int guzergahId);
        bool SaveOgrenciResim(int ogrenciId, string resim);
        bool SetOgrenciIslemTamamlandi(int? ogrenciId, string yolculukId);
        bool SetEvAdresiYakinlasti(int ogrenciId, int adresId, string adresAdi, string yolculukId, int evOkul);
        bool SetYolculukReset(string yolculukId);
        COMPLEX_MSJ[] GetMsj(int tabletNo);
        bool SetMsjOkundu(int tabletNo, int msjId);
    }
}
