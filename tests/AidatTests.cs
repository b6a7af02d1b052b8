/*
 * Tests the accrual command builders and bulk-accrual methods against a fresh Veritabani in each
 * test. Small helpers seed grades, fees, installment types, members and stored accruals. Each test
 * then builds commands, or calls a method that stores rows itself. Finally it reads
 * TblUyeAidatTahakkuk and TblBBSUyeHareket back. The ledger rows are tied to an accrual by
 * IslemId, and the tests check each one's IslemTipiId and Tutar against the accrual's amount,
 * number and dates.
 */
using System.Globalization;
using Alpha.UyeAidat.Model.Entities;
using Alpha.UyeAidat.Model.ViewModel;
using Alpha.UyeYonetim.Model.ContextModel;
using Alpha.UyeYonetim.Model.Entities;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Telvenor.Data;
using Xunit;

namespace Alpha.UyeYonetim.Context.Tests
{
    public class AidatTests
    {
        // Grade "A" with Taksit1 and Taksit2 at 1200 each, due 31.03.2024 and 30.09.2024.
        static (long derece, long t1, long t2) Tanimlar(Veritabani db)
        {
            long derece = db.Ekle("TblUyeDereceTanim", new { Adi = "A" });
            long t1 = db.Ekle("TblUyeAidatTahakkukTip", new { Aciklama = "Taksit1" });
            long t2 = db.Ekle("TblUyeAidatTahakkukTip", new { Aciklama = "Taksit2" });
            db.Ekle("TblUyeAidatTahakkukTipTarih", new { TahakkukTipId = t1, SonOdemeTarih = new DateTime(2024, 3, 31) });
            db.Ekle("TblUyeAidatTahakkukTipTarih", new { TahakkukTipId = t2, SonOdemeTarih = new DateTime(2024, 9, 30) });
            // These fees give each installment 1200. The proration comments further down work from
            // that figure: 1200 over a half year of six months is 200 a month.
            db.Ekle("TblUyeAidatDereceUcret", new { DereceId = derece, TahakkukTipId = t1, Ucret = 1200d });
            db.Ekle("TblUyeAidatDereceUcret", new { DereceId = derece, TahakkukTipId = t2, Ucret = 1200d });
            return (derece, t1, t2);
        }

        /// <summary>
        /// FirmaUnvani is "Firma " + no, which the expected message lines repeat. A null derece
        /// leaves the member with no grade, and the bulk methods report that as missing.
        /// </summary>
        static long Uye(Veritabani db, string no, long? derece) =>
            db.Ekle("TblUyeUyeTanim", new { UyeSicilNo = no, FirmaUnvani = "Firma " + no, DereceId = derece });

        // A stored 2024 accrual with its accrued-amount ledger row.
        static long Tahakkuk(Veritabani db, long uye, long tip, double tutar, int odendi = 0, string no = null)
        {
            // With no number given, the accrual takes the count of stored accruals plus one,
            // padded to eight digits, so the third stored row gets "00000003". Passing no lets the
            // numbering test seed gaps such as 00000041 and 00000009.
            no ??= (db.Say("SELECT COUNT(*) FROM TblUyeAidatTahakkuk") + 1).ToString("D8");
            // OdemeDurumu 1 marks the accrual as paid; the first-half suspension test reads it
            // back as true.
            long id = db.Ekle("TblUyeAidatTahakkuk", new { TahakkukNo = no, TahakkukTur = 1, TahakkukTipId = tip, SicilId = uye, Yil = 2024,
                TahakkukTarihi = new DateTime(2024, 3, 31), TahakkukTutari = tutar, OdemeDurumu = odendi });
            // The amount ledger row uses IslemTipiId 5 with the accrual's amount, the pairing the
            // assertions expect for every accrued amount.
            db.Ekle("TblBBSUyeHareket", new { IslemId = id, IslemTipiId = 5, UyeId = uye, Tutar = tutar, Tip = "B" });
            return id;
        }

        /// <summary>
        /// Rows come in Id order, so the positional assertions (Skip, Take, index) follow insertion
        /// order.
        /// </summary>
        static List<UyeAidatTahakkuk> Tahakkuklar(Veritabani db) => db.Satirlar<UyeAidatTahakkuk>("SELECT * FROM TblUyeAidatTahakkuk ORDER BY Id");

        /// <summary>
        /// Rows are sorted by accrual then type, so an accrual's amount row (5) comes before its
        /// late-fee row (6) in the expected tuples.
        /// </summary>
        static List<(long, int, double)> Hareketler(Veritabani db) => db.Satirlar<BBSUyeHareket>(
            "SELECT * FROM TblBBSUyeHareket ORDER BY IslemId, IslemTipiId").Select(x => (x.IslemId, x.IslemTipiId, x.Tutar)).ToList();

        /// <summary>
        /// Only the Id of each selected member is filled; the builders receive the chosen members
        /// by Id alone.
        /// </summary>
        static List<UyeUyeTanim> Secili(params long[] ids) => ids.Select(x => new UyeUyeTanim { Id = x }).ToList();

        [Fact]
        public async Task AccrualCommands_InsertUpdateAndDeleteTheAccrualWithItsLedgerRow()
        {
            using var db = new Veritabani();
            // This ledger row belongs to another accrual (IslemId 99) and must survive every step,
            // which shows the commands touch only their own accrual's rows.
            db.Ekle("TblBBSUyeHareket", new { IslemId = 99, IslemTipiId = 5, Tutar = 50d });
            var tahakkuk = new UyeAidatTahakkuk { TahakkukNo = "00000007", TahakkukTur = 1, TahakkukTipId = 3, SicilId = 4, Yil = 2024,
                TahakkukTarihi = new DateTime(2024, 3, 31), TahakkukTutari = 1200 };

            // The stored ParcalanmaTarihi is expected to equal the TahakkukTarihi given, although
            // the entity never set it.
            await db.Calistir(await db.Context.GetInsertCommand(tahakkuk, db.Token));
            var satir = Assert.Single(Tahakkuklar(db));
            Assert.Equal(("00000007", 1200d, new DateTime(2024, 3, 31)), (satir.TahakkukNo, satir.TahakkukTutari.Value, satir.ParcalanmaTarihi.Value));
            Assert.Equal(new[] { (satir.Id, 5, 1200d), (99L, 5, 50d) }, Hareketler(db));

            // Update and delete address the row by Id, so the stored Id has to be copied back onto
            // the entity first.
            tahakkuk.Id = satir.Id;
            tahakkuk.TahakkukTutari = 900;
            // Changing the amount to 900 must change both the accrual and its amount ledger row.
            await db.Calistir(await tahakkuk.UyeAidatGuncelle(db.Token, db.Context));
            Assert.Equal(900d, Assert.Single(Tahakkuklar(db)).TahakkukTutari);
            Assert.Equal(new[] { (satir.Id, 5, 900d), (99L, 5, 50d) }, Hareketler(db));

            await db.Calistir(await tahakkuk.UyeAidatSil(db.Token, db.Context));
            Assert.Empty(Tahakkuklar(db));
            Assert.Equal(new[] { (99L, 5, 50d) }, Hareketler(db));
        }

        [Fact]
        public async Task DeleteTahakkuk_RemovesTheAccrualsDuesEntriesOnly()
        {
            using var db = new Veritabani();
            long id = Tahakkuk(db, 4, 3, 1200);
            // Four more ledger types go on the same accrual. Only TESCIL is expected to remain,
            // while the amount row and the other three are removed.
            foreach (var tip in new[] { Tipler.UyeAidatTahakkukGecikme, Tipler.TUGAK, Tipler.TESKON, Tipler.TESCIL })
                db.Ekle("TblBBSUyeHareket", new { IslemId = id, IslemTipiId = (int)tip, Tutar = 10d });
            // This row has type 5 but the next IslemId, so it must stay.
            db.Ekle("TblBBSUyeHareket", new { IslemId = id + 1, IslemTipiId = 5, Tutar = 20d });
            var tahakkuk = Assert.Single(Tahakkuklar(db));

            await db.Calistir(await tahakkuk.DeleteTahakkuk(db.Token, db.Context));

            Assert.Equal(new[] { (id, (int)Tipler.TESCIL, 10d), (id + 1, 5, 20d) }, Hareketler(db));
            // The accrual row itself stays; only its ledger entries go.
            Assert.Single(Tahakkuklar(db));
        }

        [Fact]
        public async Task InsertTSqlExec_AccruesChosenMembersAndReturnsMessages()
        {
            using var db = new Veritabani();
            var (derece, t1, t2) = Tanimlar(db);
            long u1 = Uye(db, "001", derece), u2 = Uye(db, "002", derece), u3 = Uye(db, "003", derece);

            // Only u1 and u2 are chosen for type t1; u3 has the same grade but is left out and
            // gets nothing.
            var mesajlar = await new TahakkukTopluOlusturDto { SicilNoList = Secili(u1, u2), Yil = 2024, TahakkukTipId = t1,
                TahakkukTipList = new List<UyeAidatTahakkukTip> { new UyeAidatTahakkukTip { Id = t1 } } }.InsertTSqlExec(db.Token, db.Context);

            // Each line joins sicil number, title, grade, fee and type, separated by double
            // spaces, and ends with Eklendi.
            Assert.Equal(new[] { "001 - Firma 001  Derece : A Ücret : 1200  TahakkukTip : Taksit1  Eklendi.",
                "002 - Firma 002  Derece : A Ücret : 1200  TahakkukTip : Taksit1  Eklendi." }, mesajlar);
            var satirlar = Tahakkuklar(db);
            // Numbering starts at 00000001 on an empty table, and TahakkukTarihi is taken from
            // t1's due date.
            Assert.Equal(new[] { (u1, t1, "00000001", 1200d, new DateTime(2024, 3, 31)), (u2, t1, "00000002", 1200d, new DateTime(2024, 3, 31)) },
                satirlar.Select(x => (x.SicilId, x.TahakkukTipId.Value, x.TahakkukNo, x.TahakkukTutari.Value, x.TahakkukTarihi.Value)));
            Assert.Equal(satirlar.Select(x => (x.Id, 5, 1200d)), Hareketler(db));

            // TumUyeler takes every member, u3 included. The given TahakkukTutari 500 is stored
            // instead of the grade's 1200.
            var komutlar = await new TahakkukTopluOlusturDto { TumUyeler = true, Yil = 2024, TahakkukTipId = t2, TahakkukTutari = 500,
                TahakkukTarihi = new DateTime(2024, 9, 30), TahakkukAciklama = "Ek" }.InsertTSqlExecReturnSql(db.Token, db.Context);
            // The ReturnSql method only builds commands; the count is still 2 until they are run.
            Assert.Equal(2, db.Say("SELECT COUNT(*) FROM TblUyeAidatTahakkuk"));
            await db.Calistir(komutlar);

            var yeni = Tahakkuklar(db).Skip(2).ToList();
            Assert.Equal(new[] { u1, u2, u3 }, yeni.Select(x => x.SicilId));
            // Numbers continue from the two accruals stored earlier.
            Assert.Equal(new[] { "00000003", "00000004", "00000005" }, yeni.Select(x => x.TahakkukNo));
            Assert.All(yeni, x => Assert.Equal((t2, 500d, "Ek"), (x.TahakkukTipId.Value, x.TahakkukTutari.Value, x.TahakkukAciklama)));
            // Five accruals give five amount ledger rows.
            Assert.Equal(5, db.Say("SELECT COUNT(*) FROM TblBBSUyeHareket WHERE IslemTipiId = 5 AND IslemId IN (SELECT Id FROM TblUyeAidatTahakkuk)"));
        }

        [Fact]
        public async Task ParcaliInsertTSqlExec_AccruesProratedInstallmentsForEachMember()
        {
            using var db = new Veritabani();
            var (derece, t1, t2) = Tanimlar(db);
            long u1 = Uye(db, "001", derece), u2 = Uye(db, "002", derece), u3 = Uye(db, "003", null);

            var mesajlar = await new TahakkukTopluOlusturDto { SicilNoList = Secili(u1, u2, u3), Yil = 2024,
                TahakkukTarihi = new DateTime(2024, 3, 10) }.ParcaliInsertTSqlExec(db.Token, db.Context);

            // Three members yield five messages. Only index 1, for 001, and index 4, for 003, are
            // checked.
            Assert.Equal(5, mesajlar.Count);
            // On 10.03, Taksit1 is 733,33, which is three remaining months at 200 plus 20 days of
            // a month's 200 (133.33). Taksit2 keeps the full 1200. A comma is the decimal
            // separator in the message.
            Assert.Equal("001 - Firma 001  Derece : A Ücret : 733,33  Eklendi. Ücret : 1200  Eklendi.", mesajlar[1]);
            // A member with no grade gets both missing messages and no rows.
            Assert.Equal("003 - Firma 003  Tanımlı Derece Bulunamadı Tanımlı Ücret Bulunamadı", mesajlar[4]);
            var satirlar = Tahakkuklar(db);
            // Each graded member gets two installments, numbered in member order; u3 gets none.
            Assert.Equal(new[] { (u1, t1, 733.33, "00000001"), (u1, t2, 1200d, "00000002"), (u2, t1, 733.33, "00000003"), (u2, t2, 1200d, "00000004") },
                satirlar.Select(x => (x.SicilId, x.TahakkukTipId.Value, x.TahakkukTutari.Value, x.TahakkukNo)));
            // Each installment's TahakkukTarihi is its type's due date, not the 10.03 request
            // date.
            Assert.Equal(new[] { new DateTime(2024, 3, 31), new DateTime(2024, 9, 30) }, satirlar.Take(2).Select(x => x.TahakkukTarihi.Value));
            Assert.Equal(satirlar.Select(x => (x.Id, 5, x.TahakkukTutari.Value)), Hareketler(db));
        }

        [Theory]
        [InlineData(false, 733.33)]
        [InlineData(true, 800d)]
        public async Task AskidanFaaleDonus_BuildsProratedInstallmentsForReactivatedMembers(bool izmir, double taksit1)
        {
            using var db = new Veritabani();
            var (derece, t1, t2) = Tanimlar(db);
            long u1 = Uye(db, "001", derece), u2 = Uye(db, "002", derece);
            var model = new TahakkukTopluOlusturDto { SicilNoList = Secili(u1, u2), Yil = 2024, TahakkukTarihi = new DateTime(2024, 3, 10) };

            // For the same 10.03 date, the Izmir method is expected to give Taksit1 800 where the
            // other gives 733.33. Taksit2 is 1200 in both.
            var komutlar = izmir ? await model.AskidanFaaleDonusTSqlExecIzmir(db.Token, db.Context) : await model.AskidanFaaleDonusTSqlExec(db.Token, db.Context);
            // Both methods only build commands; nothing is stored before Calistir.
            Assert.Equal(0, db.Say("SELECT COUNT(*) FROM TblUyeAidatTahakkuk"));
            await db.Calistir(komutlar);

            var satirlar = Tahakkuklar(db);
            Assert.Equal(new[] { (u1, t1, taksit1, "00000001"), (u1, t2, 1200d, "00000002"), (u2, t1, taksit1, "00000003"), (u2, t2, 1200d, "00000004") },
                satirlar.Select(x => (x.SicilId, x.TahakkukTipId.Value, x.TahakkukTutari.Value, x.TahakkukNo)));
            // Descriptions are fixed per installment: "Yıllık Aidat Ücreti 1. Taksit" and "2.
            // Taksit".
            Assert.Equal(new[] { "Yıllık Aidat Ücreti 1. Taksit", "Yıllık Aidat Ücreti 2. Taksit" }, satirlar.Take(2).Select(x => x.TahakkukAciklama));
            Assert.Equal(satirlar.Select(x => (x.Id, 5, x.TahakkukTutari.Value)), Hareketler(db));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task FaaldenAskiyaDonus_SecondHalfShortensTaksit2AndKeepsTaksit1(bool izmir)
        {
            using var db = new Veritabani();
            var (derece, t1, t2) = Tanimlar(db);
            long uye = Uye(db, "001", derece);
            long id1 = Tahakkuk(db, uye, t1, 1200), id2 = Tahakkuk(db, uye, t2, 1200);
            // A member whose grade has no Taksit2 fee: its stored Taksit2 stays as it is.
            long dereceB = db.Ekle("TblUyeDereceTanim", new { Adi = "B" });
            db.Ekle("TblUyeAidatDereceUcret", new { DereceId = dereceB, TahakkukTipId = t1, Ucret = 800d });
            long uyeB = Uye(db, "002", dereceB), id3 = Tahakkuk(db, uyeB, t2, 900);
            // 15.09 falls in the second half, so only Taksit2 rows are expected to change.
            var model = new TahakkukTopluOlusturDto { SicilNoList = Secili(uye, uyeB), Yil = 2024, TahakkukTarihi = new DateTime(2024, 9, 15) };

            await db.Calistir(izmir ? await model.FaaldenAskiyaDonusTSqlExecIzmir(db.Token, db.Context) : await model.FaaldenAskiyaDonusTSqlExec(db.Token, db.Context));

            var satirlar = Tahakkuklar(db);
            // Taksit1 stays 1200 and the graded member's Taksit2 drops to 600. Grade B has no
            // Taksit2 fee, so its 900 is kept. Yil is unchanged everywhere.
            Assert.Equal(new[] { (id1, 1200d, 2024), (id2, 600d, 2024), (id3, 900d, 2024) }, satirlar.Select(x => (x.Id, x.TahakkukTutari.Value, x.Yil)));
            // The shortened Taksit2 is expected to carry ParcalanmaTarihi 31.03.2024, not the
            // 15.09 request date.
            Assert.Equal(new DateTime(2024, 3, 31), satirlar[1].ParcalanmaTarihi);
            // Ledger amounts follow the new accrual amounts one for one.
            Assert.Equal(new[] { (id1, 5, 1200d), (id2, 5, 600d), (id3, 5, 900d) }, Hareketler(db));
        }

        [Fact]
        public async Task DatabaseContext_IsTheConnectionTheJobsRunOn()
        {
            // From here on, the current thread formats numbers and dates in tr-TR.
            CultureInfo.CurrentCulture = new CultureInfo("tr-TR");
            // A file database, unlike a single connection, lets a second context check afterwards
            // what was really written.
            string dosya = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            DbContextOptions<AlphaUyeYonetimDatabaseContext> Secenek() =>
                new DbContextOptionsBuilder<AlphaUyeYonetimDatabaseContext>().UseSqlite($"Data Source={dosya}").Options;
            try
            {
                using (var context = new AlphaUyeYonetimDatabaseContext(Secenek()))
                {
                    // The schema script is read from the test output folder.
                    context.Database.ExecuteSqlRaw(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")));
                    var tsql = new TSqlContext(context);
                    var tahakkuk = new UyeAidatTahakkuk { TahakkukNo = "00000001", SicilId = 4, Yil = 2024, TahakkukTutari = 1200, GecikmeTutari = 30 };
                    // This runs through TSqlContext.ExecuteAsync with affectEveryCommand false and
                    // a TokenInfo with no user name. GecikmeTutari 30 must yield a late-fee row
                    // besides the amount row.
                    await tsql.ExecuteAsync(await tsql.GetInsertCommand(tahakkuk, new Telvenor.Model.General.TokenInfo()), false);

                    // The check reads through the same DbConnection that the context holds and
                    // TSqlContext used.
                    var baglanti = context.Database.GetDbConnection();
                    long id = baglanti.ExecuteScalar<long>("SELECT Id FROM TblUyeAidatTahakkuk WHERE TahakkukNo = '00000001'");
                    // Both ledger rows point at the new accrual: type 5 for the amount and 6 for
                    // the late fee.
                    Assert.Equal(new[] { (id, 5L), (id, 6L) }, baglanti.Query<(long, long)>("SELECT IslemId, IslemTipiId FROM TblBBSUyeHareket ORDER BY IslemTipiId"));
                }
                // A fresh context on the same file still sees both rows, so the transaction
                // reached the file.
                using (var yeniden = new AlphaUyeYonetimDatabaseContext(Secenek()))
                    Assert.Equal(2L, yeniden.Database.GetDbConnection().ExecuteScalar<long>("SELECT COUNT(*) FROM TblBBSUyeHareket"));
            }
            finally
            {
                // Pooled SQLite connections keep the file open, and File.Delete would fail without
                // clearing them.
                Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                File.Delete(dosya);
            }
        }

        [Fact]
        public async Task Accruing_SkipsAnExistingAccrualAndReportsMissingFees()
        {
            using var db = new Veritabani();
            var (derece, t1, t2) = Tanimlar(db);
            long dereceB = db.Ekle("TblUyeDereceTanim", new { Adi = "B" });
            // Grade B has only a Taksit2 fee.
            db.Ekle("TblUyeAidatDereceUcret", new { DereceId = dereceB, TahakkukTipId = t2, Ucret = 600d });
            long u1 = Uye(db, "001", derece), u2 = Uye(db, "002", dereceB);
            // u1 already holds a Taksit1 accrual for 2024, so asking for t1 again must not add
            // one.
            Tahakkuk(db, u1, t1, 1200);

            // No fee of the requested type: the member gets no accrual, and its line carries the missing-fee message.
            var mesajlar = await new TahakkukTopluOlusturDto { SicilNoList = Secili(u1, u2), Yil = 2024, TahakkukTipId = t1,
                TahakkukTipList = new List<UyeAidatTahakkukTip> { new UyeAidatTahakkukTip { Id = t1 } } }.InsertTSqlExec(db.Token, db.Context);
            // An existing accrual gives "Zaten Eklenmiştir." with the full details. A missing fee
            // cuts the line short after the grade.
            Assert.Equal(new[] { "001 - Firma 001  Derece : A Ücret : 1200  TahakkukTip : Taksit1  Zaten Eklenmiştir.",
                "002 - Firma 002  Derece : B Tanımlı Ücret Bulunamadı" }, mesajlar);
            // Neither call added an accrual or a ledger row.
            Assert.Single(Tahakkuklar(db));
            Assert.Single(Hareketler(db));

            // An installment with no fee gets the missing-fee message; the other installment is accrued.
            mesajlar = await new TahakkukTopluOlusturDto { SicilNoList = Secili(u2), Yil = 2024, TahakkukTarihi = new DateTime(2024, 3, 10) }
                .ParcaliInsertTSqlExec(db.Token, db.Context);
            // The first-half date would prorate Taksit1, but grade B has no such fee, so only the
            // message comes back.
            Assert.Contains("1.Taksit İçin Tanımlı Ücret Bulunamadı", mesajlar[0]);
            var yeni = Tahakkuklar(db)[1];
            // Taksit2 is accrued at grade B's full 600.
            Assert.Equal((u2, t2, 600d), (yeni.SicilId, yeni.TahakkukTipId.Value, yeni.TahakkukTutari.Value));

            // A request with a date and no type, run again, finds the accrual it stored with a null type.
            var istek = new TahakkukTopluOlusturDto { SicilNoList = Secili(u2), Yil = 2025, TahakkukTutari = 300, TahakkukTarihi = new DateTime(2025, 5, 1) };
            await istek.InsertTSqlExec(db.Token, db.Context);
            // The second call must find the first call's accrual, stored with a null
            // TahakkukTipId, and report it instead of adding another.
            Assert.EndsWith("Zaten Eklenmiştir.", Assert.Single(await istek.InsertTSqlExec(db.Token, db.Context)));
            Assert.Single(Tahakkuklar(db), x => x.Yil == 2025);
        }

        [Theory]
        [InlineData("00000042", "00000041", "00000009")]
        [InlineData("00000001")]
        public async Task InsertTSqlExec_NumbersTheAccrualAfterTheHighestNumber(string beklenen, params string[] mevcut)
        {
            using var db = new Veritabani();
            long uye = Uye(db, "001", null);
            foreach (var no in mevcut)
                Tahakkuk(db, 50, 9, 1, no: no);

            // With no type and no grade, the given amount 300 is stored and TahakkukTipId stays
            // null.
            await new TahakkukTopluOlusturDto { SicilNoList = Secili(uye), Yil = 2024, TahakkukTutari = 300,
                TahakkukTarihi = new DateTime(2024, 5, 1) }.InsertTSqlExec(db.Token, db.Context);

            var yeni = Tahakkuklar(db).Single(x => x.SicilId == uye);
            // The new number is the highest stored number plus one, not the count plus one. With
            // 41 and 9 stored the result is 42, where the count would give 3; an empty table gives
            // 00000001.
            Assert.Equal((beklenen, (long?)null, 300d), (yeni.TahakkukNo, yeni.TahakkukTipId, yeni.TahakkukTutari.Value));
        }

        [Theory]
        [InlineData(5, 31, 206.67, 1200d)]   // first half: 1 month (200) + the 31st as one day (6.67)
        [InlineData(9, 10, null, 733.33)]    // second half: 3 months (600) + 20 days of one month's fee (133.33), no Taksit1
        [InlineData(10, 31, null, 406.67)]   // second half: 2 months (400) + the 31st as one day (6.67)
        public async Task ParcaliInsertTSqlExec_ProratesTheInstallmentsByDate(int ay, int gun, double? taksit1, double taksit2)
        {
            using var db = new Veritabani();
            var (derece, t1, t2) = Tanimlar(db);
            long uye = Uye(db, "001", derece);

            // A first-half date accrues a prorated Taksit1 and the full Taksit2, while a
            // second-half date accrues only a prorated Taksit2.
            await new TahakkukTopluOlusturDto { SicilNoList = Secili(uye), Yil = 2024, TahakkukTarihi = new DateTime(2024, ay, gun) }
                .ParcaliInsertTSqlExec(db.Token, db.Context);

            // The expected list is built in installment order, Taksit1 first when there is one.
            var beklenen = new List<(long, double)>();
            if (taksit1.HasValue) beklenen.Add((t1, taksit1.Value));
            beklenen.Add((t2, taksit2));
            Assert.Equal(beklenen, Tahakkuklar(db).Select(x => (x.TahakkukTipId.Value, x.TahakkukTutari.Value)));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task FaaldenAskiyaDonus_FirstHalfKeepsPaidTaksit1ShortensUnpaidAndRemovesTaksit2(bool izmir)
        {
            using var db = new Veritabani();
            var (derece, t1, t2) = Tanimlar(db);
            long odeyen = Uye(db, "001", derece), odemeyen = Uye(db, "002", derece);
            long p1 = Tahakkuk(db, odeyen, t1, 1200, odendi: 1), p2 = Tahakkuk(db, odeyen, t2, 1200);
            long u1 = Tahakkuk(db, odemeyen, t1, 1200), u2 = Tahakkuk(db, odemeyen, t2, 1200);
            // An extra late-fee row (type 6, 40) on the unpaid Taksit2 must go together with that
            // accrual.
            db.Ekle("TblBBSUyeHareket", new { IslemId = u2, IslemTipiId = 6, Tutar = 40d });
            long yeni1 = Uye(db, "003", derece), yeni2 = Uye(db, "004", derece);

            // 15.03 falls in the first half.
            var model = new TahakkukTopluOlusturDto { SicilNoList = Secili(odeyen, odemeyen, yeni1, yeni2), Yil = 2024, TahakkukTarihi = new DateTime(2024, 3, 15) };
            await db.Calistir(izmir ? await model.FaaldenAskiyaDonusTSqlExecIzmir(db.Token, db.Context) : await model.FaaldenAskiyaDonusTSqlExec(db.Token, db.Context));

            var satirlar = Tahakkuklar(db);
            // Paid Taksit1 keeps 1200 and unpaid Taksit1 drops to 600. Both Taksit2 rows are gone,
            // since only two stored rows precede the new ones.
            Assert.Equal(new[] { (p1, 1200d, 2024, true), (u1, 600d, 2024, false) },
                satirlar.Take(2).Select(x => (x.Id, x.TahakkukTutari.Value, x.Yil, x.OdemeDurumu.GetValueOrDefault())));
            Assert.Equal(new DateTime(2024, 3, 31), satirlar[1].ParcalanmaTarihi);
            // Members with no Taksit1 get one each, under a number of its own.
            Assert.Equal(new[] { (yeni1, 600d, "00000005"), (yeni2, 600d, "00000006") }, satirlar.Skip(2).Select(x => (x.SicilId, x.TahakkukTutari.Value, x.TahakkukNo)));
            // Exactly one amount row is left per remaining accrual, so the removed Taksit2 rows
            // took their amount and late-fee entries with them.
            Assert.Equal(satirlar.Select(x => (x.Id, 5, x.TahakkukTutari.Value)), Hareketler(db));
        }

        [Theory]
        [InlineData(50d)]
        [InlineData(0d)]
        public async Task UyeAidatOlustur_AddsALateFeeLedgerRowOnlyForANonZeroFee(double gecikme)
        {
            using var db = new Veritabani();
            // UyeAidatOlustur builds the insert of an accrual with its ledger rows; Calistir runs
            // them.
            await db.Calistir(await new UyeAidatTahakkuk { TahakkukNo = "00000001", SicilId = 4, Yil = 2024, TahakkukTutari = 1200,
                GecikmeTutari = gecikme }.UyeAidatOlustur(db.Token, db.Context));

            long id = Assert.Single(Tahakkuklar(db)).Id;
            var beklenen = new List<(long, int, double)> { (id, 5, 1200d) };
            // A late-fee row (type 6) is expected only for a non-zero GecikmeTutari.
            if (gecikme != 0) beklenen.Add((id, 6, gecikme));
            Assert.Equal(beklenen, Hareketler(db));
        }

        [Fact]
        public async Task GetUpdateCommand_InsertsMissingLedgerRows_AndRemovesAZeroedLateFee()
        {
            using var db = new Veritabani();
            // The accrual is stored directly, with no ledger rows of its own.
            long id = db.Ekle("TblUyeAidatTahakkuk", new { TahakkukNo = "00000005", SicilId = 4, Yil = 2024, TahakkukTutari = 100d });
            // This row belongs to the next IslemId and must stay untouched by both updates.
            db.Ekle("TblBBSUyeHareket", new { IslemId = id + 1, IslemTipiId = 5, Tutar = 20d });
            var tahakkuk = new UyeAidatTahakkuk { Id = id, TahakkukNo = "00000005", SicilId = 4, Yil = 2024, TahakkukTutari = 1200.456, GecikmeTutari = 30 };

            await db.Calistir(await db.Context.GetUpdateCommand(tahakkuk, db.Token));

            Assert.Equal(1200.456, Assert.Single(Tahakkuklar(db)).TahakkukTutari);
            // The missing amount and late-fee rows are inserted. The ledger amount is rounded to
            // two places (1200.46), while the accrual keeps 1200.456.
            Assert.Equal(new[] { (id, 5, 1200.46), (id, 6, 30d), (id + 1, 5, 20d) }, Hareketler(db));

            // A late fee set back to zero removes its ledger row.
            tahakkuk.GecikmeTutari = 0;
            await db.Calistir(await db.Context.GetUpdateCommand(tahakkuk, db.Token));
            // The amount row and the neighbour's row are unchanged.
            Assert.Equal(new[] { (id, 5, 1200.46), (id + 1, 5, 20d) }, Hareketler(db));
        }
    }
}
