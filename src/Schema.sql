-- The module's tables in SQLite, as the library reads and writes them.
-- Numbers are REAL, Ids and flags INTEGER, dates and codes TEXT.

CREATE TABLE TblTescilBeyanname (Id INTEGER PRIMARY KEY AUTOINCREMENT, TescilNo INTEGER, TescilTipId INTEGER, IslemTipiId INTEGER,
    TescilTarihi TEXT, SicilId INTEGER, SicilAltId INTEGER, SatisSekliId INTEGER, HareketYilId INTEGER, HareketAyId INTEGER,
    Uyelik REAL, TopTescil REAL, TopGecikme REAL, ToplamSoh REAL, TopGecAmme REAL, TopStopaj REAL, DevamKonut REAL, DevamHizmet REAL,
    Atanmamis REAL, AtanmamisFatTar TEXT,
    EkleyenKullanici TEXT, EklemeTarihi TEXT, GuncelleyenKullanici TEXT, GuncellemeTarihi TEXT);

CREATE TABLE TblTescilBeyannameDetay (Id INTEGER PRIMARY KEY AUTOINCREMENT, BeyannameId INTEGER, IslemTipiId INTEGER, UrunId INTEGER,
    BirimId INTEGER, Miktar REAL, Adet INTEGER, Stopaj REAL, SicilAltId INTEGER, SatisSekliAltId INTEGER, FatMusTarih TEXT, MahsulYili INTEGER,
    EkleyenKullanici TEXT, EklemeTarihi TEXT, GuncelleyenKullanici TEXT, GuncellemeTarihi TEXT);

CREATE TABLE TblTescilDevir (Id INTEGER PRIMARY KEY AUTOINCREMENT, IslemTipiId INTEGER, TescilId INTEGER, YeniSicilID INTEGER,
    YeniUyelikTurId INTEGER, MalikId INTEGER, TescilTarihi TEXT, StockId INTEGER, BirimId INTEGER, Miktar REAL, Tarih TEXT, UyeId INTEGER,
    Tip TEXT, Stopaj REAL, IslemTarih TEXT,
    EkleyenKullanici TEXT, EklemeTarihi TEXT, GuncelleyenKullanici TEXT, GuncellemeTarihi TEXT);

CREATE TABLE TblTescilTipTanim (Id INTEGER PRIMARY KEY AUTOINCREMENT, SwUyelikMi INTEGER, UstTip TEXT);

CREATE TABLE TblBBSUyeHareket (Id INTEGER PRIMARY KEY AUTOINCREMENT, IslemId INTEGER, IslemDetayId INTEGER, IslemTipiId INTEGER,
    Tarih TEXT, UyeId INTEGER, StokSicilId INTEGER, StockId INTEGER, Miktar REAL, Tutar REAL, IslemNo TEXT, Tip TEXT,
    KarsiIslemId INTEGER, KarsiIslemTipiId INTEGER, TahakkukTarih TEXT,
    EkleyenKullanici TEXT, EklemeTarihi TEXT, GuncelleyenKullanici TEXT, GuncellemeTarihi TEXT);

CREATE TABLE TblBBSStockHareket (Id INTEGER PRIMARY KEY AUTOINCREMENT, IslemId INTEGER, IslemDetayId INTEGER, IslemTipiId INTEGER,
    StockId INTEGER, BirimId INTEGER, Miktar REAL, Miktar2 REAL, TescilTarih TEXT, FaturaTarih TEXT, Tarih TEXT, UyeId INTEGER,
    StokSicilId INTEGER, UyeSicilId INTEGER, IslemNo TEXT, Aciklama TEXT, Tip TEXT, Bilesen INTEGER, Hesap INTEGER,
    AyDonem INTEGER, YilDonem INTEGER, MahsulYili INTEGER, StockTipGrupId INTEGER,
    EkleyenKullanici TEXT, EklemeTarihi TEXT, GuncelleyenKullanici TEXT, GuncellemeTarihi TEXT);

CREATE TABLE TblBBSStockle (Id INTEGER PRIMARY KEY AUTOINCREMENT, StockId INTEGER, SicilId INTEGER, SicilIdAl INTEGER, MiktarHesap REAL);

CREATE TABLE TblBBSStockTanim (Id INTEGER PRIMARY KEY AUTOINCREMENT, SaNtcId INTEGER);

CREATE TABLE TblBBSIslemBilesen (Id INTEGER PRIMARY KEY AUTOINCREMENT, IslemTipiId INTEGER, SwPasifKon INTEGER, StockId INTEGER, Miktar REAL,
    DevirFizVarmi INTEGER, DevirTuzVarmi INTEGER, swaidatistanaziclenecek INTEGER);

CREATE TABLE TblBBSSicil (Id INTEGER PRIMARY KEY AUTOINCREMENT, SaSicilTipId INTEGER);

CREATE TABLE TblBBSUyelikTurTanim (Id INTEGER PRIMARY KEY AUTOINCREMENT, swaidatistanaziclenecek INTEGER);

CREATE TABLE TblUyeUyeTanim (Id INTEGER PRIMARY KEY AUTOINCREMENT, UyeSicilNo TEXT, FirmaUnvani TEXT, DereceId INTEGER);

CREATE TABLE TblUyeDereceTanim (Id INTEGER PRIMARY KEY AUTOINCREMENT, Adi TEXT);

CREATE TABLE TblUyeAidatTahakkuk (Id INTEGER PRIMARY KEY AUTOINCREMENT, TahakkukNo TEXT, TahakkukTur INTEGER, TahakkukTipId INTEGER,
    SicilId INTEGER, Yil INTEGER, TahakkukTarihi TEXT, ParcalanmaTarihi TEXT, OdemeTarihi TEXT, TahakkukTutari REAL, GecikmeTutari REAL,
    OdemeTutari REAL, OdemeDurumu INTEGER, TahakkukAciklama TEXT,
    TopAidat REAL, TopAidatGecikme REAL, TopTugAideatGecikme REAL, TopTugeskon REAL,
    EkleyenKullanici TEXT, EklemeTarihi TEXT, GuncelleyenKullanici TEXT, GuncellemeTarihi TEXT);

CREATE TABLE TblUyeAidatDereceUcret (Id INTEGER PRIMARY KEY AUTOINCREMENT, DereceId INTEGER, TahakkukTipId INTEGER, Ucret REAL);

CREATE TABLE TblUyeAidatTahakkukTip (Id INTEGER PRIMARY KEY AUTOINCREMENT, Aciklama TEXT);

CREATE TABLE TblUyeAidatTahakkukTipTarih (Id INTEGER PRIMARY KEY AUTOINCREMENT, TahakkukTipId INTEGER, SonOdemeTarih TEXT);

CREATE VIEW VwUyeAidatTahakkukTipTarih AS
    SELECT Tarih.Id, Tarih.TahakkukTipId, Tarih.SonOdemeTarih, Tip.Aciklama AS TahakkukTip
    FROM TblUyeAidatTahakkukTipTarih Tarih INNER JOIN TblUyeAidatTahakkukTip Tip ON Tip.Id = Tarih.TahakkukTipId;

CREATE TABLE TblStockMaster (Id INTEGER PRIMARY KEY AUTOINCREMENT, VarsayilanBirimId INTEGER);

CREATE TABLE TblStockBirim (Id INTEGER PRIMARY KEY AUTOINCREMENT, Kod TEXT);

CREATE TABLE TblStockBirimDonusum (Id INTEGER PRIMARY KEY AUTOINCREMENT, StockId INTEGER, BirimId INTEGER, DonusumBirimId INTEGER, Deger INTEGER);

CREATE TABLE TblStockBilesenTanim (Id INTEGER PRIMARY KEY AUTOINCREMENT, UstStockId INTEGER, UstStockMiktar REAL, EtDonusum INTEGER);

CREATE TABLE TblStockBilesenTanimDetay (Id INTEGER PRIMARY KEY AUTOINCREMENT, BilesenId INTEGER, StockId INTEGER, StockMiktar REAL,
    Tip TEXT, BirimId INTEGER);

CREATE TABLE TblStockTipGrupEslestirme (Id INTEGER PRIMARY KEY AUTOINCREMENT, StockId INTEGER, StockTipGrupId INTEGER);

CREATE TABLE TblTescilSatisSekli (Id INTEGER PRIMARY KEY AUTOINCREMENT, TeminatStopajHesapla INTEGER);

CREATE TABLE TblTescilHareketYilTanim (Id INTEGER PRIMARY KEY AUTOINCREMENT, Adi TEXT);

CREATE TABLE TblTescilHareketAyTanim (Id INTEGER PRIMARY KEY AUTOINCREMENT, Kod TEXT);
