// The library as its callers use it: a declaration with two lines inserted and deleted, then
// dues accrued for two members, on an SQLite database made from Schema.sql.
using System.Globalization;
using Alpha.Tescil.Model.Entities;
using Alpha.UyeAidat.Model.Entities;
using Alpha.UyeAidat.Model.ViewModel;
using Alpha.UyeYonetim.Context;
using Alpha.UyeYonetim.Model.Entities;
using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Telvenor.Data;
using Telvenor.Model.General;

// Set before any output, so the dates and doubles printed below use Turkish formatting, for
// example a decimal comma.
CultureInfo.CurrentCulture = new CultureInfo("tr-TR");
// An in-memory SQLite database exists only while this connection stays open, so the connection
// must stay open for the whole run, or the schema and every row are lost.
using var baglanti = new SqliteConnection("Data Source=:memory:");
baglanti.Open();
// The EF context and the Dapper calls below share this one open connection, so both see the same
// in-memory database.
var context = new TSqlContext(new AlphaUyeYonetimDatabaseContext(
    new DbContextOptionsBuilder<AlphaUyeYonetimDatabaseContext>().UseSqlite(baglanti).Options));
// The schema must be created before any insert; Schema.sql is read from the program's output
// directory.
baglanti.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")));
var token = new TokenInfo { KullaniciAdi = "ornek" };

// Builds the parameter list from the column list, so "DereceId, Ucret" becomes "@DereceId,
// @Ucret", and returns the new row's rowid; columns must be separated by exactly ", " and must
// match property names on the row object.
long Ekle(string tablo, string kolonlar, object satir) =>
    baglanti.ExecuteScalar<long>($"INSERT INTO {tablo} ({kolonlar}) VALUES (@{kolonlar.Replace(", ", ", @")}); SELECT last_insert_rowid()", satir);

// Dapper returns dynamic rows, which can be cast to IDictionary so each column prints as
// name=value.
void Yaz(string baslik, string sql)
{
    Console.WriteLine(baslik);
    foreach (IDictionary<string, object> satir in baglanti.Query(sql))
        Console.WriteLine("  " + string.Join(", ", satir.Select(x => $"{x.Key}={x.Value}")));
}

// Prints the four tables a declaration's insert and delete write to.
void Hareketler(string baslik)
{
    Console.WriteLine($"== {baslik}");
    Yaz("Declarations:", "SELECT Id, TescilNo, TopTescil, ToplamSoh FROM TblTescilBeyanname");
    Yaz("Lines:", "SELECT Id, BeyannameId, UrunId, Miktar, Stopaj FROM TblTescilBeyannameDetay");
    Yaz("Stock movements:", "SELECT IslemId, IslemDetayId, StockId, Tip, Miktar, UyeId FROM TblBBSStockHareket");
    Yaz("Member movements:", "SELECT IslemId, IslemTipiId, Tutar, UyeId FROM TblBBSUyeHareket");
}

// Reference rows: a registration type, a product in kilograms, a sale type that computes withholding.
long tescilTip = Ekle("TblTescilTipTanim", "UstTip, SwUyelikMi", new { UstTip = "A", SwUyelikMi = 0 });
// The unit's Id becomes the product's default unit.
long kg = Ekle("TblStockBirim", "Kod", new { Kod = "Kg" });
long urun = Ekle("TblStockMaster", "VarsayilanBirimId", new { VarsayilanBirimId = kg });
long satis = Ekle("TblTescilSatisSekli", "TeminatStopajHesapla", new { TeminatStopajHesapla = 1 });

// Id is left 0 here, so the commands built from this object depend on the Id that the insert
// publishes.
var beyanname = new TescilBeyanname
{
    TescilNo = 1001, TescilTipId = tescilTip, TescilTarihi = new DateTime(2024, 3, 10), SicilId = 1, SatisSekliId = satis,
    TopTescil = 250, ToplamSoh = 40
};
// Two lines for the same product, 1200 and 800, each with its own sub-registry and invoice date.
var detaylar = new[]
{
    new TescilBeyannameDetay { UrunId = urun, Miktar = 1200, Adet = 40, Stopaj = 18, SicilAltId = 2, FatMusTarih = new DateTime(2024, 3, 8) },
    new TescilBeyannameDetay { UrunId = urun, Miktar = 800, Adet = 25, Stopaj = 12, SicilAltId = 3, FatMusTarih = new DateTime(2024, 3, 9) }
};

// The declaration's insert publishes its new Id, which each line's commands read, in the same call.
var ekle = await beyanname.Insert(token, context);
// Each line's commands join the header's list, so everything is run by the single ExecuteAsync
// call that follows.
foreach (var detay in detaylar)
    ekle.AddRange(await TransactionExtention.CreateTranSactionTescilHareketTemlikatBedelde(detay, context, beyanname, token, false));
await context.ExecuteAsync(ekle, false);
Hareketler("After Insert");

// The stored Id is read back by TescilNo so the delete commands address the saved row.
beyanname.Id = baglanti.ExecuteScalar<long>("SELECT Id FROM TblTescilBeyanname WHERE TescilNo = 1001");
var sil = await beyanname.Delete(token, context);
// The beyanname object supplies @Id, and Dapper maps the lines loaded by that parameter onto
// TescilBeyannameDetay.
foreach (var detay in baglanti.Query<TescilBeyannameDetay>("SELECT * FROM TblTescilBeyannameDetay WHERE BeyannameId = @Id", beyanname))
    sil.AddRange(await detay.DeleteBBSClear(beyanname, token, context));
// The header delete and every line's clearing commands run together in one call.
await context.ExecuteAsync(sil, false);
Hareketler("After Delete");

// Dues: a grade with its fee, the installment types with their due dates, two members.
long derece = Ekle("TblUyeDereceTanim", "Adi", new { Adi = "1. Derece" });
Ekle("TblUyeAidatDereceUcret", "DereceId, Ucret", new { DereceId = derece, Ucret = 1200d });
var taksitler = new List<UyeAidatTahakkukTip>();
// Two installment types, each given a single due date; the objects passed on carry only their Id.
foreach (var (aciklama, sonOdeme) in new[] { ("Taksit1", new DateTime(2024, 6, 30)), ("Taksit2", new DateTime(2024, 12, 31)) })
{
    long tip = Ekle("TblUyeAidatTahakkukTip", "Aciklama", new { Aciklama = aciklama });
    Ekle("TblUyeAidatTahakkukTipTarih", "TahakkukTipId, SonOdemeTarih", new { TahakkukTipId = tip, SonOdemeTarih = sonOdeme });
    taksitler.Add(new UyeAidatTahakkukTip { Id = tip });
}
// Each member is inserted with grade derece, and the list keeps objects holding only the new Id.
var uyeler = new[] { ("0001", "Anadolu Tarım A.Ş."), ("0002", "Ege Hububat Ltd.") }
    .Select(x => new UyeUyeTanim { Id = Ekle("TblUyeUyeTanim", "UyeSicilNo, FirmaUnvani, DereceId", new { UyeSicilNo = x.Item1, FirmaUnvani = x.Item2, DereceId = derece }) })
    .ToList();

// Accrues dues for both members and both installment types of 2024 and returns messages, which are
// printed next.
var mesajlar = await new TahakkukTopluOlusturDto { Yil = 2024, SicilNoList = uyeler, TahakkukTipList = taksitler }.InsertTSqlExec(token, context);
Console.WriteLine("== InsertTSqlExec");
mesajlar.ForEach(x => Console.WriteLine("  " + x));
// Shows the accruals and their ledger rows, so the result can be checked against the 1200 fee.
Yaz("Accruals:", "SELECT Id, TahakkukNo, SicilId, TahakkukTipId, TahakkukTarihi, TahakkukTutari FROM TblUyeAidatTahakkuk");
Yaz("Ledger rows:", "SELECT IslemId, IslemTipiId, IslemNo, UyeId, Tutar FROM TblBBSUyeHareket");
