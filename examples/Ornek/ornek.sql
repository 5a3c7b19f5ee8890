-- Örneğin verisi: bir firmanın (LS_FIRMA_ID = 1) güzergahı, servisi, tableti, iki öğrencisi ve bir velisi.
-- Taze bir veritabanına yüklenir (scripts/db.sh examples/Ornek/ornek.sql): hostesin kullanıcı ID'si 1, velininki 2 olur.
INSERT INTO LS_KULLANICI (SIFRE, GSM_NO) VALUES ('1234', '05551110000');
INSERT INTO LS_KULLANICI (SIFRE, GSM_NO, EMAIL) VALUES ('4321', '05321234567', 'veli@ornek.com');

INSERT INTO GUZERGAH (ADI, LS_FIRMA_ID) VALUES ('Moda - Kadıköy', 1);
INSERT INTO SERVIS_ARACI (PLAKA, LS_FIRMA_ID) VALUES ('34 OKL 34', 1);
INSERT INTO SERVIS_ARACI_GUZERGAHLARI (SERVIS_ARAC_ID, GUZERGAH_ID) VALUES (currval('servis_araci_id_seq'), currval('guzergah_id_seq'));
INSERT INTO TABLET_SABITLER (CIHAZ_ID, SERVIS_ARACI_ID, LS_FIRMA_ID) VALUES ('TABLET-0001', currval('servis_araci_id_seq'), 1);

INSERT INTO OGRENCI (ADI, SOYADI, GUZERGAH_ID, LS_FIRMA_ID) VALUES ('Ali', 'Yılmaz', currval('guzergah_id_seq'), 1);
INSERT INTO OKUL_VARISLAR (ADI, ENLEM, BOYLAM, EV_OKUL, OGRENCI_ID, LS_FIRMA_ID) VALUES ('Ali''nin evi', 40.9900, 29.0300, 0, currval('ogrenci_id_seq'), 1);
INSERT INTO OGRENCI_VELI (OGRENCI_ID, VELI_ID) VALUES (currval('ogrenci_id_seq'), 2);
INSERT INTO VELI_AYARLAR (VELI_ID, AYARLAR_ID, DEGER, LS_FIRMA_ID)
    SELECT 2, ID, 1, 1 FROM AYARLAR WHERE ADI IN ('OKULA GIDIS SERVISE BINDI', 'BILDIRIM SMS');

INSERT INTO OGRENCI (ADI, SOYADI, GUZERGAH_ID, LS_FIRMA_ID) VALUES ('Zeynep', 'Kaya', currval('guzergah_id_seq'), 1);
INSERT INTO OKUL_VARISLAR (ADI, ENLEM, BOYLAM, EV_OKUL, OGRENCI_ID, LS_FIRMA_ID) VALUES ('Zeynep''in evi', 40.9950, 29.0400, 0, currval('ogrenci_id_seq'), 1);

INSERT INTO OKUL_VARISLAR (ADI, ENLEM, BOYLAM, EV_OKUL, TOPLU, OGRENCI_ID, LS_FIRMA_ID) VALUES ('Moda Koleji', 40.9800, 29.0250, 1, 1, 0, 1);
