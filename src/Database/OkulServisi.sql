-- Okul servisi veritabanı: tablolar, fonksiyonlar ve ayar adları (PostgreSQL, şema dbo).
SET search_path = dbo, public;

CREATE TABLE LS_KULLANICI (
    ID serial PRIMARY KEY,
    SIFRE varchar(50),
    GSM_NO text,
    EMAIL text,
    PUSH_ID_MOBIL text,
    SIFREMI_UNUTTUM_SAYI integer,
    SIFREMI_UNUTTUM_SON_TARIH timestamp,
    SIFREMI_UNUTTUM_ISLEM_NUMARASI integer,
    IPTAL_TARIHI timestamp
);

-- Hostesin ya da velinin bu firmadaki hesabı: ID, kullanıcının LS_KULLANICI.ID'sidir
CREATE TABLE SERVIS_HOSTESI_VELI (ID integer PRIMARY KEY DEFAULT nextval('ls_kullanici_id_seq'), ADI text, LS_FIRMA_ID integer);

CREATE TABLE GUZERGAH (ID serial PRIMARY KEY, ADI text, LS_FIRMA_ID integer);

CREATE TABLE SERVIS_ARACI (
    ID serial PRIMARY KEY,
    PLAKA text,
    ENLEM double precision,
    BOYLAM double precision,
    TARIH timestamp,
    EV_OKUL integer,
    YOLCULUK_ID text,
    IPTAL_TARIHI timestamp,
    LS_FIRMA_ID integer
);

CREATE TABLE SERVIS_ARACI_GUZERGAHLARI (ID serial PRIMARY KEY, SERVIS_ARAC_ID integer, GUZERGAH_ID integer);

CREATE TABLE TABLET_SABITLER (ID serial PRIMARY KEY, CIHAZ_ID text, SERVIS_ARACI_ID integer, LS_FIRMA_ID integer);

CREATE TABLE OGRENCI (
    ID serial PRIMARY KEY,
    ADI text,
    SOYADI text,
    GUZERGAH_ID integer,
    VELI_EMAIL text,
    VELI_GSM text,
    RESMI text,
    OKULA_GIDIS_SERVISE_BILDI integer DEFAULT 0,
    OKULA_GIDIS_SERVISTEN_INDI integer DEFAULT 0,
    OKULA_GIDIS_GELMEDI integer DEFAULT 0,
    OKULA_GIDIS_SERVIS_YAKLASTI integer DEFAULT 0,
    EVE_DONUS_SERVISE_BILDI integer DEFAULT 0,
    EVE_DONUS_SERVISTEN_INDI integer DEFAULT 0,
    EVE_DONUS_GELMEDI integer DEFAULT 0,
    EVE_DONUS_SERVIS_YAKLASTI integer DEFAULT 0,
    IPTAL_TARIHI timestamp,
    LS_FIRMA_ID integer
);

CREATE TABLE OGRENCI_VELI (ID serial PRIMARY KEY, OGRENCI_ID integer, VELI_ID integer, IPTAL_TARIHI timestamp);

CREATE TABLE OKUL_VARISLAR (
    ID serial PRIMARY KEY,
    ADI text,
    ENLEM double precision,
    BOYLAM double precision,
    EV_OKUL integer,
    TOPLU integer DEFAULT 0,
    OGRENCI_ID integer,
    EYLEM text,
    IPTAL_TARIHI timestamp,
    LS_FIRMA_ID integer
);

CREATE TABLE OGRENCI_OKUL_VARISLAR (
    ID serial PRIMARY KEY,
    OGRENCI_ID integer,
    OKUL_VARISLAR_ID integer,
    BILDIRIM_ID integer,
    IPTAL_TARIHI timestamp,
    LS_FIRMA_ID integer
);

CREATE TABLE OGRENCI_SERVIS_EYLEM (
    ID serial PRIMARY KEY,
    YOLCULUK_ID text,
    OGRENCI_ID integer,
    HOSTES_ID integer,
    SERVIS_ARACI_ID integer,
    GUZERGAH_ID integer,
    EYLEM text,
    EV_OKUL integer,
    ENLEM double precision,
    BOYLAM double precision,
    OKUL_VARISLAR_ID integer,
    ISLEM integer,
    ISLEM_TARIHI timestamp,
    IPTAL_TARIHI timestamp,
    LS_FIRMA_ID integer
);

CREATE TABLE AYARLAR (ID serial PRIMARY KEY, ADI text);

INSERT INTO AYARLAR (ADI) VALUES
    ('OKULA GIDIS SERVISE BINDI'), ('OKULA GIDIS SERVISTEN INDI'), ('OKULA GITMEDI'),
    ('EVE DONUS SERVISE BINDI'), ('EVE DONUS SERVISTEN INDI'), ('EVE GELMEDI'), ('EVE DONUS SERVIS YAKLASTI'),
    ('BILDIRIM MAIL'), ('BILDIRIM SMS'), ('BILDIRIM NOTIFICATION'), ('BILDIRIM SESLI ARAMA');

CREATE TABLE VELI_AYARLAR (ID serial PRIMARY KEY, VELI_ID integer, AYARLAR_ID integer, DEGER integer, LS_FIRMA_ID integer);

CREATE TABLE VELI_BILDIRIM (
    ID serial PRIMARY KEY,
    VELI_ID integer,
    OGRENCI_ID integer,
    YOLCULUK_ID text,
    AYAR_ID integer,
    AYARLAR_BILDIRIM_ID integer,
    MESAJ text,
    TARIH timestamp,
    SONUC integer,
    IPTAL_TARIHI timestamp,
    LS_FIRMA_ID integer
);

CREATE TABLE MESAJ (ID serial PRIMARY KEY, TABLET_ID integer, MESAJ text, TARIH timestamp, LS_FIRMA_ID integer);

CREATE TABLE MESAJ_OKUNDU (ID serial PRIMARY KEY, MSJ_ID integer, TABLET_ID integer, TARIH timestamp, LS_FIRMA_ID integer);

-- İki 'POINT(boylam enlem)' metni arasındaki büyük daire mesafesi, metre
CREATE FUNCTION fn_ikiBolgeMesafe(a text, b text) RETURNS double precision LANGUAGE sql IMMUTABLE AS $$
    SELECT 2 * 6371000 * asin(least(1, sqrt(sin(radians(q[2]::float8 - p[2]::float8) / 2) ^ 2
        + cos(radians(p[2]::float8)) * cos(radians(q[2]::float8)) * sin(radians(q[1]::float8 - p[1]::float8) / 2) ^ 2)))
    FROM regexp_match($1, '\(\s*(\S+)\s+(\S+)\s*\)') AS p, regexp_match($2, '\(\s*(\S+)\s+(\S+)\s*\)') AS q
$$;

-- Velinin öğrencisinin o servisteki iptal edilmemiş son eylemi
CREATE FUNCTION fnVeliAktifOgrenciEylem(veli_id integer, servis_araci_id integer, ogrenci_id integer) RETURNS text LANGUAGE sql STABLE AS $$
    SELECT E.EYLEM FROM OGRENCI_SERVIS_EYLEM AS E
    WHERE E.IPTAL_TARIHI IS NULL AND E.SERVIS_ARACI_ID = $2 AND E.OGRENCI_ID = $3
    AND EXISTS (SELECT 1 FROM OGRENCI_VELI AS OVE WHERE OVE.IPTAL_TARIHI IS NULL AND OVE.VELI_ID = $1 AND OVE.OGRENCI_ID = $3)
    ORDER BY E.ID DESC LIMIT 1
$$;

-- Güzergahın öğrencileri ve yolculuktaki son eylemleri
CREATE FUNCTION COMPLEX_OGRECILER(guzergah_id integer, yolculuk_id text, ls_firma_id integer)
RETURNS TABLE (ID integer, ISIM text, EYLEM text, EV_OKUL integer) LANGUAGE sql STABLE AS $$
    SELECT O.ID, O.ADI || ' ' || O.SOYADI, E.EYLEM, E.EV_OKUL FROM OGRENCI AS O
    LEFT JOIN LATERAL (SELECT SE.EYLEM, SE.EV_OKUL FROM OGRENCI_SERVIS_EYLEM AS SE
        WHERE SE.OGRENCI_ID = O.ID AND SE.YOLCULUK_ID = $2 AND SE.IPTAL_TARIHI IS NULL ORDER BY SE.ID DESC LIMIT 1) AS E ON TRUE
    WHERE O.GUZERGAH_ID = $1 AND O.LS_FIRMA_ID = $3 AND O.IPTAL_TARIHI IS NULL
    ORDER BY O.ID
$$;

-- Velinin öğrencilerinin eylemleri
CREATE FUNCTION CUSTOM_VELI_OGRENCI_EYLEM(veli_id integer)
RETURNS TABLE (OGRENCI_ID integer, OGRENCI text, EYLEM text, EV_OKUL integer, ISLEM_TARIHI timestamp) LANGUAGE sql STABLE AS $$
    SELECT O.ID, O.ADI || ' ' || O.SOYADI, SE.EYLEM, SE.EV_OKUL, SE.ISLEM_TARIHI
    FROM OGRENCI_VELI AS OVE
    JOIN OGRENCI AS O ON O.ID = OVE.OGRENCI_ID
    JOIN OGRENCI_SERVIS_EYLEM AS SE ON SE.OGRENCI_ID = O.ID AND SE.IPTAL_TARIHI IS NULL
    WHERE OVE.VELI_ID = $1 AND OVE.IPTAL_TARIHI IS NULL
    ORDER BY SE.ID DESC
$$;

-- Bütün ayarlar ve velinin değeri (yoksa 0)
CREATE FUNCTION CUSTON_VELI_AYAR_LISTESI(veli_id integer)
RETURNS TABLE (AYARLAR_ID integer, ADI text, DEGER integer) LANGUAGE sql STABLE AS $$
    SELECT A.ID, A.ADI, COALESCE((SELECT VA.DEGER FROM VELI_AYARLAR AS VA WHERE VA.VELI_ID = $1 AND VA.AYARLAR_ID = A.ID ORDER BY VA.ID DESC LIMIT 1), 0)
    FROM AYARLAR AS A
    ORDER BY A.ID
$$;

-- Tabletin henüz okunmamış mesajları
CREATE FUNCTION COMPLEX_MSJ(tablet_id integer)
RETURNS TABLE (ID integer, MESAJ text, TARIH timestamp) LANGUAGE sql STABLE AS $$
    SELECT M.ID, M.MESAJ, M.TARIH FROM MESAJ AS M
    WHERE M.TABLET_ID = $1 AND NOT EXISTS (SELECT 1 FROM MESAJ_OKUNDU AS MO WHERE MO.MSJ_ID = M.ID AND MO.TABLET_ID = $1)
    ORDER BY M.TARIH, M.ID
$$;
