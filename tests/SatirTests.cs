/*
 * Tests the declaration-line jobs. These store the line, write its component and exit stock
 * movements, and charge its withholding as a type-7 member movement. They also reject a missing
 * header with code 9000 and an unknown registration type with code 9001. Tanim seeds the reference
 * rows a line reads and builds a matching header and line. Ekle runs the header insert and the
 * line builder together, the way callers use them. The theories vary one reference row at a time
 * to trace unit conversion, party swapping and the withholding rules.
 */
using Alpha.Tescil.Model.Entities;
using Alpha.UyeYonetim.Model;
using Alpha.UyeYonetim.Model.ContextModel;
using Dapper;
using Telvenor.Exceptions;
using Xunit;

namespace Alpha.UyeYonetim.Context.Tests
{
    /// <summary>Jobs 6-8: saving, inserting and deleting one declaration line, and the rules they rest on.</summary>
    public class SatirTests
    {
        /// <summary>The reference rows a line reads: a registration type, a product and a sale type that computes withholding.</summary>
        sealed class Tanim
        {
            /// <summary>
            /// Ids of the seeded rows. TescilTip's UstTip decides which party enters and which
            /// exits.
            /// </summary>
            public long TescilTip, Urun, StopajliSatis, StopajsizSatis;

            public Tanim(Veritabani db, string ustTip = "A")
            {
                TescilTip = db.Ekle("TblTescilTipTanim", new { UstTip = ustTip, SwUyelikMi = 0 });
                Urun = db.Ekle("TblStockMaster", new { VarsayilanBirimId = 0 });
                // Two sale types: one that computes withholding and one that does not. The
                // withholding theory picks between them for the header and the line.
                StopajliSatis = db.Ekle("TblTescilSatisSekli", new { TeminatStopajHesapla = 1 });
                StopajsizSatis = db.Ekle("TblTescilSatisSekli", new { TeminatStopajHesapla = 0 });
            }

            public TescilBeyanname Beyanname() => new TescilBeyanname
            {
                TescilNo = 41, TescilTipId = TescilTip, TescilTarihi = new DateTime(2024, 3, 10), SicilId = 7, SatisSekliId = StopajliSatis
            };

            /// <summary>
            /// SicilAltId 8 is the party opposite the header's SicilId 7. Miktar 5 and Adet 2
            /// appear separately in the component movements.
            /// </summary>
            public TescilBeyannameDetay Detay() => new TescilBeyannameDetay
            {
                UrunId = Urun, Miktar = 5, Adet = 2, Stopaj = 12.5, SicilAltId = 8, FatMusTarih = new DateTime(2024, 3, 1)
            };
        }

        /// <summary>
        /// Olustur calls the line builder, whose stopajTarih flag changes how the withholding is
        /// dated and charged.
        /// </summary>
        static Task<List<Telvenor.Data.TSqlExec>> Olustur(Veritabani db, TescilBeyannameDetay detay, TescilBeyanname beyanname, bool stopajTarih = false) =>
            TransactionExtention.CreateTranSactionTescilHareketTemlikatBedelde(detay, db.Context, beyanname, db.Token, stopajTarih);

        /// <summary>Inserts the declaration and the line in one call, as the callers do, and returns the line's stored Id.</summary>
        static async Task<long> Ekle(Veritabani db, TescilBeyannameDetay detay, TescilBeyanname beyanname, bool stopajTarih = false)
        {
            // The header is inserted in the same run as the line, yet the line ends up with the
            // header's Id as its BeyannameId.
            await db.Calistir(await beyanname.Insert(db.Token, db.Context), await Olustur(db, detay, beyanname, stopajTarih));
            // MAX(Id) is the newest line, which here is the one just inserted.
            return db.Say("SELECT MAX(Id) FROM TblTescilBeyannameDetay");
        }

        static double Tutar(Veritabani db, string sql, object param = null) => db.Satirlar<double>(sql, param).Single();

        static List<BBSStockHareket> StokHareketleri(Veritabani db) => db.Satirlar<BBSStockHareket>("SELECT * FROM TblBBSStockHareket ORDER BY Id");

        [Fact]
        public async Task TescilBeyannameDetayKaydet_InsertsANewLineThenRewritesItsRows()
        {
            using var db = new Veritabani();
            var tanim = new Tanim(db);
            var beyanname = tanim.Beyanname();
            await db.Calistir(await beyanname.Insert(db.Token, db.Context));
            beyanname.Id = db.Say("SELECT Id FROM TblTescilBeyanname");
            var detay = tanim.Detay();

            // The line's Id is still 0 here, so this TescilBeyannameDetayKaydet call inserts it.
            await db.Calistir(await TransactionExtention.BeyannameGuncelle(beyanname, db.Token, db.Context, false),
                await db.Context.TescilBeyannameDetayKaydet(detay, beyanname, db.Token, false));

            // Passing the header as the parameter object binds @Id to its Id.
            detay.Id = db.Say("SELECT Id FROM TblTescilBeyannameDetay WHERE BeyannameId = @Id", beyanname);
            // With UstTip "A", the entry (G) goes to SicilId 7 and the exit (C) to SicilAltId 8,
            // both for quantity 5.
            Assert.Equal(new[] { ("G", 7L, 5d), ("C", 8L, 5d) }, StokHareketleri(db).Select(x => (x.Tip, x.UyeId.Value, x.Miktar)));
            Assert.All(StokHareketleri(db), x => Assert.Equal((beyanname.Id, detay.Id), (x.IslemId, x.IslemDetayId)));
            Assert.Equal(12.5, Tutar(db, "SELECT Tutar FROM TblBBSUyeHareket WHERE IslemId = @Id AND IslemTipiId = 7", detay));

            // The line now carries the header Id and its stored Id, so the second save rewrites
            // its rows. Reading Miktar through Single would throw if a second line had been
            // inserted.
            detay.BeyannameId = beyanname.Id;
            detay.Miktar = 6;
            detay.Stopaj = 14;
            await db.Calistir(await db.Context.TescilBeyannameDetayKaydet(detay, beyanname, db.Token, false));

            Assert.Equal(6d, Tutar(db, "SELECT Miktar FROM TblTescilBeyannameDetay"));
            Assert.Equal(new[] { ("G", 6d), ("C", 6d) }, StokHareketleri(db).Select(x => (x.Tip, x.Miktar)));
            Assert.Equal(14, Tutar(db, "SELECT Tutar FROM TblBBSUyeHareket WHERE IslemId = @Id AND IslemTipiId = 7", detay));
        }

        [Fact]
        public async Task CreateTranSaction_WritesAMovementPerComponentTheExitAndTheWithholding()
        {
            using var db = new Veritabani();
            var tanim = new Tanim(db);
            // Two component stocks, whose default units lead below to the quantity 5 and the count
            // 2.
            long bilesen1 = db.Ekle("TblStockMaster", new { VarsayilanBirimId = 9 }), bilesen2 = db.Ekle("TblStockMaster", new { VarsayilanBirimId = 4 });
            // With this component definition, the product is split into component entries and no
            // longer enters itself.
            long tanimId = db.Ekle("TblStockBilesenTanim", new { UstStockId = tanim.Urun, EtDonusum = 0 });
            db.Ekle("TblStockBilesenTanimDetay", new { BilesenId = tanimId, StockId = bilesen1 });
            db.Ekle("TblStockBilesenTanimDetay", new { BilesenId = tanimId, StockId = bilesen2 });

            long detayId = await Ekle(db, tanim.Detay(), tanim.Beyanname());

            long beyannameId = db.Say("SELECT Id FROM TblTescilBeyanname");
            Assert.Equal(beyannameId, db.Say("SELECT BeyannameId FROM TblTescilBeyannameDetay"));
            // Each component enters on its own (a weight unit takes the quantity, any other the count); the product itself only exits.
            Assert.Equal(new[] { (bilesen1, "G", true, 5d), (bilesen2, "G", true, 2d), (tanim.Urun, "C", false, 5d) },
                StokHareketleri(db).Select(x => (x.StockId, x.Tip, x.Bilesen, x.Miktar)));
            Assert.All(StokHareketleri(db), x => Assert.Equal((beyannameId, detayId), (x.IslemId, x.IslemDetayId)));
            var stopaj = Assert.Single(db.Satirlar<BBSUyeHareket>("SELECT * FROM TblBBSUyeHareket WHERE IslemTipiId = 7"));
            // The withholding is keyed to the line's Id, not the header's. It charges SicilId 7
            // with the line's Stopaj of 12.5.
            Assert.Equal((detayId, 12.5, 7L), (stopaj.IslemId, stopaj.Tutar, stopaj.UyeId.Value));
        }

        [Fact]
        public async Task DeleteBBSClear_RemovesTheLineItsMovementsAndItsWithholding()
        {
            using var db = new Veritabani();
            var tanim = new Tanim(db);
            var beyanname = tanim.Beyanname();
            var detay = tanim.Detay();
            // The delete needs both the line's Id and its BeyannameId to find the movements and
            // the withholding.
            detay.Id = await Ekle(db, detay, beyanname);
            detay.BeyannameId = db.Say("SELECT Id FROM TblTescilBeyanname");

            await db.Calistir(await detay.DeleteBBSClear(beyanname, db.Token, db.Context));

            Assert.Equal(0, db.Say("SELECT COUNT(*) FROM TblTescilBeyannameDetay"));
            Assert.Empty(StokHareketleri(db));
            Assert.Equal(0, db.Say("SELECT COUNT(*) FROM TblBBSUyeHareket WHERE IslemTipiId = 7"));
        }

        [Fact]
        public async Task LineBuilders_RejectAMissingHeaderOrRegistrationType()
        {
            using var db = new Veritabani();
            var tanim = new Tanim(db);
            var beyanname = tanim.Beyanname();

            // With a null header, both builders throw code 9000.
            Assert.Equal(9000, (await Assert.ThrowsAsync<TelvenorException<UyeYonetimErrorCodesModel>>(() => db.Context.TescilBeyannameDetayKaydet(tanim.Detay(), null, db.Token, false))).Code);
            Assert.Equal(9000, (await Assert.ThrowsAsync<TelvenorException<UyeYonetimErrorCodesModel>>(() => tanim.Detay().DeleteBBSClear(null, db.Token, db.Context))).Code);
            // TescilTipId 99 has no seeded registration type, so both builders throw code 9001.
            beyanname.TescilTipId = 99;
            Assert.Equal(9001, (await Assert.ThrowsAsync<TelvenorException<UyeYonetimErrorCodesModel>>(() => Olustur(db, tanim.Detay(), beyanname))).Code);
            Assert.Equal(9001, (await Assert.ThrowsAsync<TelvenorException<UyeYonetimErrorCodesModel>>(() => db.Context.TescilBeyannameDetayKaydet(tanim.Detay(), beyanname, db.Token, false))).Code);
        }

        [Theory]
        [InlineData(true, 60d)]
        [InlineData(false, 5d)]
        public async Task UnitConversion_ScalesTheQuantityByTheAdToKgFactorWhenThereIsOne(bool carpanVar, double beklenen)
        {
            using var db = new Veritabani();
            var tanim = new Tanim(db);
            long ad = db.Ekle("TblStockBirim", new { Kod = "Ad" }), kg = db.Ekle("TblStockBirim", new { Kod = "Kg" });
            // The product's default unit becomes "Kg". With the Ad-to-Kg factor of 12, the
            // quantity 5 turns into 60. Without a factor it stays 5, and BirimId is kg in both
            // cases.
            db.Baglanti.Execute("UPDATE TblStockMaster SET VarsayilanBirimId = @kg", new { kg });
            if (carpanVar)
                db.Ekle("TblStockBirimDonusum", new { StockId = tanim.Urun, BirimId = ad, DonusumBirimId = kg, Deger = 12 });

            await Ekle(db, tanim.Detay(), tanim.Beyanname());

            Assert.All(StokHareketleri(db), x => Assert.Equal((beklenen, kg), (x.Miktar, x.BirimId)));
        }

        [Theory]
        [InlineData("A", 7L, 8L)]
        [InlineData("B", 8L, 7L)]
        public async Task EntryAndExit_SwapTheirPartiesWithUstTip(string ustTip, long giris, long cikis)
        {
            using var db = new Veritabani();
            var tanim = new Tanim(db, ustTip);

            await Ekle(db, tanim.Detay(), tanim.Beyanname());

            Assert.Equal(new[] { ("G", giris), ("C", cikis) }, StokHareketleri(db).Select(x => (x.Tip, x.UyeId.Value)));
        }

        [Theory]
        [InlineData(false, true, 12.5, 0)]
        [InlineData(null, true, 12.5, 1)]
        [InlineData(true, null, 0d, 0)]
        public async Task Withholding_FollowsTheHeaderSaleTypeBeforeTheLineSubTypeAndSkipsAZeroAmount(bool? baslikStopajli, bool? altStopajli, double stopaj, int beklenen)
        {
            using var db = new Veritabani();
            var tanim = new Tanim(db);
            // null leaves the sale type unset. true picks the withholding sale type and false the
            // other one.
            long? Satis(bool? stopajli) => stopajli == null ? null : stopajli.Value ? tanim.StopajliSatis : tanim.StopajsizSatis;
            var beyanname = tanim.Beyanname();
            beyanname.SatisSekliId = Satis(baslikStopajli);
            var detay = tanim.Detay();
            detay.SatisSekliAltId = Satis(altStopajli);
            detay.Stopaj = stopaj;

            await Ekle(db, detay, beyanname);

            Assert.Equal(beklenen, db.Say("SELECT COUNT(*) FROM TblBBSUyeHareket WHERE IslemTipiId = 7"));
        }

        [Fact]
        public async Task StopajTarihParametre_DatesTheWithholdingToThePeriodStartAndChargesTheSubRegistry()
        {
            using var db = new Veritabani();
            var tanim = new Tanim(db);
            var beyanname = tanim.Beyanname();
            // With stopajTarih on, the year "2024" and the month code "3" date the withholding to
            // 1 March 2024. The charge goes to sub-registry 8 instead of SicilId 7.
            beyanname.HareketYilId = db.Ekle("TblTescilHareketYilTanim", new { Adi = "2024" });
            beyanname.HareketAyId = db.Ekle("TblTescilHareketAyTanim", new { Kod = "3" });
            var detay = tanim.Detay();

            await Ekle(db, detay, beyanname, stopajTarih: true);

            var stopaj = Assert.Single(db.Satirlar<BBSUyeHareket>("SELECT * FROM TblBBSUyeHareket WHERE IslemTipiId = 7"));
            Assert.Equal((new DateTime(2024, 3, 1), 8L), (stopaj.Tarih.Value, stopaj.UyeId.Value));
            // The line's own invoice date is still 1 March after the job runs.
            Assert.Equal(new DateTime(2024, 3, 1), detay.FatMusTarih);
        }
    }
}
