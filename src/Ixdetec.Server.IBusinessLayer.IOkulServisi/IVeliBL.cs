/*
 * Contract of twelve methods: eight take a veliId or a record and return arrays or a bool.
 * GetAyarlar takes nothing, and SaveVeliAdreslerBildirimkayit takes an ogrenciOkulVarisId and a
 * bildirim int. The two password methods return strings.
 */
using Ixdetec.Server.DataClasses.OkulServisi;

namespace Ixdetec.Server.IBusinessLayer.IOkulServisi
{
    public interface IVeliBL
    {
        CUSTOM_VELI_OGRENCI_EYLEM[] GetVeliOgrenciEylemListesi(int veliId);
        AYARLAR[] GetAyarlar();
        VELI_AYARLAR[] GetVeliAyarlar(int veliId);
        CUSTON_VELI_AYAR_LISTESI[] GetVeliAyarlarCustom(int veliId);
        bool SaveVeliAyarlar(VELI_AYARLAR data);
        bool SaveVeli(SERVIS_HOSTESI_VELI data);
        COMPLEX_VELI_HARITA[] GetVeliHarita(int veliId);
        COMPLEX_VELI_ADRESLER[] GetVeliAdresler(int veliId);
        bool SaveVeliAdreslerBildirimkayit(int ogrenciOkulVarisId, int bildirim);
        bool VeliUyelikIptali(int veliId);
        string GetSifremiUnuttum();
        string GetSifreDegistir(string eskiSifre, string yeniSifre);
    }
}
