/*
 * Tests the transfer jobs, which write, rewrite and delete stock movements, and the jobs that
 * insert or update a transfer together with its own movement. KayitliDevir stores a transfer with
 * one row in each category and its type's components. It also seeds an unrelated movement,
 * Baskasi, that every job must leave alone. Hareketler renders the movement table as sorted
 * "type/IslemId/StockId/Miktar" strings, so a whole expected set can be compared in one assertion.
 * Each test uses its own Veritabani and runs the returned commands through db.Calistir.
 */
using Alpha.Tescil.Model.Entities;
using Alpha.UyeYonetim.Model.ContextModel;
using Telvenor.Model.General;
using Xunit;

namespace Alpha.UyeYonetim.Context.Tests
{
    public class DevirTests
    {
        /// <summary>
        /// A stored transfer (IslemTipiId 30, owner a real person, fee-eligible membership) with one
        /// row of each transfer category, its type's service components, and one movement of
        /// another transfer that no job of this transfer may touch.
        /// </summary>
        static TescilDevir KayitliDevir(Veritabani db, int devirVarmi)
        {
            // A registration type that is a membership, with UstTip "A", for the transfer's
            // TescilId.
            long tescilTip = db.Ekle("TblTescilTipTanim", new { SwUyelikMi = 1, UstTip = "A" });
            long malik = db.Ekle("TblBBSSicil", new { SaSicilTipId = (int)General.StokSicilTur.GercekKisi });
            long uyelik = db.Ekle("TblBBSUyelikTurTanim", new { swaidatistanaziclenecek = General.ParamEvet });
            // An active component of type 30, rendered as "12/Id/300/1" after the job runs.
            db.Ekle("TblBBSIslemBilesen", new { IslemTipiId = 30, SwPasifKon = 0, StockId = 300, Miktar = 1.0 });
            // A passive component (SwPasifKon 1) that the expected set still includes.
            db.Ekle("TblBBSIslemBilesen", new { IslemTipiId = 30, SwPasifKon = 1, StockId = 301, Miktar = 2.0, DevirFizVarmi = 1, swaidatistanaziclenecek = 1 });
            db.Ekle("TblBBSIslemBilesen", new { IslemTipiId = 30, SwPasifKon = 0, StockId = 100, Miktar = 9.0 }); // the transferred stock itself
            db.Ekle("TblBBSIslemBilesen", new { IslemTipiId = 31, SwPasifKon = 0, StockId = 302, Miktar = 9.0 }); // another transfer type
            // Another transfer's movement with IslemId 999. The constant Baskasi is this row in
            // Hareketler's format, and each test expects it to survive.
            db.Ekle("TblBBSStockHareket", new { IslemId = 999, IslemDetayId = 999, IslemTipiId = (int)Tipler.bsBilesenHizmetTip, StockId = 300, Miktar = 1.0, Tip = "B" });
            // The nested rows link to each other by Id: physical row 21 points to component 11,
            // borrowed row 42 to 41, and trade row 52 to 51. The movements' IslemId values in the
            // expected strings are these row Ids. DevirVarmi comes from the parameter and decides
            // whether the update job builds or deletes movements.
            var devir = new TescilDevir
            {
                IslemTipiId = 30, TescilId = tescilTip, MalikId = malik, YeniUyelikTurId = uyelik, YeniSicilID = 50,
                TescilTarihi = new DateTime(2024, 5, 2), StockId = 100, Miktar = 7, Tip = "Z",
                BBSTescilDurumlari = new BBSTescilDurumlari { DevirVarmi = devirVarmi },
                BBSDevirBilesens = { new BBSDevirBilesen { Id = 11, StockId = 201 } },
                BBSDevirFiziki = { new BBSDevirFiziki { Id = 21, BBSDevirBilesenId = 11, StockId = 201, SicilId = 60, Miktar = 4 } },
                BBSDevirIsverenLers = { new BBSDevirIsverenLer { Id = 31, StockId = 202, SicilId = 61, Miktar = 2 } },
                BBSDevirOdunclus = { new BBSDevirOdunclu { Id = 41 } },
                BBSDevirOdunclu = { new BBSDevirOdunclu { Id = 42, BBSDevirOdunclukId = 41, StockId = 203, SicilId = 62, Miktar = 3 } },
                BBSDevirMeslekTicarethanes = { new BBSDevirMeslekticarethane { Id = 51 } },
                BBSDevirMeslekTicarethane = { new BBSDevirMeslekticarethane { Id = 52, BBSDevirMeslekticarethaneId = 51, StockId = 204, SicilId = 63, Miktar = 5 } }
            };
            // Only the header columns are stored. The category rows exist on the object alone, and
            // the jobs read them from there. The returned Id is put on the object because
            // movements are matched against it.
            devir.Id = db.Ekle("TblTescilDevir", new { devir.IslemTipiId, devir.TescilId, devir.YeniSicilID, devir.YeniUyelikTurId, devir.MalikId, devir.StockId, devir.Miktar, devir.Tip });
            return devir;
        }

        /// <summary>The stock movements as type/IslemId/StockId/Miktar.</summary>
        static List<string> Hareketler(Veritabani db) => db
            .Satirlar<BBSStockHareket>("SELECT * FROM TblBBSStockHareket ORDER BY IslemTipiId, IslemId, StockId")
            .Select(x => $"{x.IslemTipiId}/{x.IslemId}/{x.StockId}/{x.Miktar}").ToList();

        const string Baskasi = "12/999/300/1";

        [Fact]
        public async Task TescilDevirStokHareketOlustur_WritesTheMovements_AndTescildevirStokHareketSilDeletesThemAll()
        {
            using var db = new Veritabani();
            var devir = KayitliDevir(db, General.ParamEvet);

            await db.Calistir(await devir.TescilDevirStokHareketOlustur(db.Token, db.Context));

            // The physical row fills the component's movement; the service components skip the
            // transferred stock, other types, and take the SwPasifKon one since the type licenses it.
            Assert.Equal(new[]
            {
                $"12/{devir.Id}/300/1", $"12/{devir.Id}/301/2", Baskasi, "16/31/202/2", "17/11/201/4", "19/42/203/3", "21/52/204/5"
            }, Hareketler(db));
            // The physical row's SicilId 60 becomes StokSicilId, and the transfer's YeniSicilID 50
            // becomes UyeSicilId. IslemDetayId is the transfer's Id.
            Assert.Equal(1, db.Say("SELECT COUNT(*) FROM TblBBSStockHareket WHERE IslemTipiId = 17 AND StokSicilId = 60 AND UyeSicilId = 50 AND IslemDetayId = @Id", new { devir.Id }));

            await db.Calistir(await devir.TescildevirStokHareketSil(db.Token, db.Context));

            // Only Baskasi remains, so the delete matched this transfer's movements and nothing
            // else.
            Assert.Equal(new[] { Baskasi }, Hareketler(db));
        }

        [Fact]
        public async Task TescilDevirStokHareketGuncelle_BuildsTheMovementsWhenDevirVarmiIsEvet_AndDeletesThemWhenHayir()
        {
            using var db = new Veritabani();
            var devir = KayitliDevir(db, General.ParamEvet);

            await db.Calistir(await devir.TescilDevirStokHareketGuncelle(db.Token, db.Context));

            // On update the physical row gets its own movement and the component's stays without a quantity.
            Assert.Equal(new[]
            {
                $"12/{devir.Id}/300/1", $"12/{devir.Id}/301/2", Baskasi, "16/31/202/2", "17/11/201/0", "18/21/201/4", "19/42/203/3", "21/52/204/5"
            }, Hareketler(db));
            // The employer row's movement carries the registration date, as on create.
            Assert.Equal(1, db.Say("SELECT COUNT(*) FROM TblBBSStockHareket WHERE IslemTipiId = 16 AND Tarih = @TescilTarihi", new { devir.TescilTarihi }));

            // A second update rewrites the stored movements rather than adding them again.
            await db.Calistir(await devir.TescilDevirStokHareketGuncelle(db.Token, db.Context));
            // Eight rows means the seven movements of this transfer plus Baskasi. Nothing was
            // added on the second run.
            Assert.Equal(8, Hareketler(db).Count);

            // Switching DevirVarmi to Hayir makes the same update call delete the transfer's
            // movements instead of building them.
            devir.BBSTescilDurumlari.DevirVarmi = General.ParamHayir;
            await db.Calistir(await devir.TescilDevirStokHareketGuncelle(db.Token, db.Context));

            Assert.Equal(new[] { Baskasi }, Hareketler(db));
        }

        [Fact]
        public async Task DevirHareketGuncelle_And_StokHareketGuncelle_InsertTheTransferAndItsMovement()
        {
            using var db = new Veritabani();
            // Both transfers have Id 0, so each job inserts the transfer first and then links the
            // movement to the new Id.
            var yeni = new TescilDevir { StockId = 100, BirimId = 3, Miktar = 7, Tarih = new DateTime(2024, 5, 2), UyeId = 9, Tip = "Z" };
            var ikinci = new TescilDevir { StockId = 101, BirimId = 3, Miktar = 5, Tarih = new DateTime(2024, 5, 3), UyeId = 9, Tip = "S" };

            await db.Calistir(await TransactionExtention.DevirHareketGuncelle(yeni, db.Token, db.Context));
            await db.Calistir(await TransactionExtention.StokHareketGuncelle(ikinci, db.Token, db.Context));

            // Each movement is linked through IslemId, IslemDetayId and IslemNo to its transfer's new Id.
            var satirlar = db.Satirlar<(long, double, string)>(
                "SELECT d.StockId, h.Miktar, h.Tip || '/' || h.Aciklama FROM TblTescilDevir d JOIN TblBBSStockHareket h " +
                "ON h.IslemId = d.Id AND h.IslemDetayId = d.Id AND h.IslemNo = CAST(d.Id AS TEXT) AND h.StockId = d.StockId AND h.IslemTipiId = 2 ORDER BY d.Id");
            Assert.Equal(new[] { (100L, 7d, "Z/DEVİR HAREKETİ"), (101L, 5d, "S/DEVİR HAREKETİ") }, satirlar);
            Assert.Equal(2, db.Say("SELECT COUNT(*) FROM TblBBSStockHareket"));
        }

        [Fact]
        public async Task DevirHareketGuncelle_OnAStoredTransfer_RewritesItsMovementWithoutDuplicate_OrAddsTheMissingOne()
        {
            using var db = new Veritabani();
            // One stored transfer with its type-2 movement, and a second one with no movement, to
            // cover both branches of the update.
            long devirId = db.Ekle("TblTescilDevir", new { StockId = 100, BirimId = 3, Miktar = 7.0, Tip = "Z" });
            long hareketId = db.Ekle("TblBBSStockHareket", new { IslemId = devirId, IslemDetayId = devirId, IslemTipiId = 2, StockId = 100, Miktar = 7.0, Tip = "Z" });
            long hareketsizId = db.Ekle("TblTescilDevir", new { StockId = 102, BirimId = 3, Miktar = 1.0, Tip = "Z" });

            await db.Calistir(await TransactionExtention.DevirHareketGuncelle(new TescilDevir { Id = devirId, StockId = 101, BirimId = 3, Miktar = 8, Tip = "Z" }, db.Token, db.Context));
            await db.Calistir(await TransactionExtention.DevirHareketGuncelle(new TescilDevir { Id = hareketsizId, StockId = 102, BirimId = 3, Miktar = 2, Tip = "Z" }, db.Token, db.Context));

            Assert.Equal(new[] { (devirId, 101L, 8d), (hareketsizId, 102L, 2d) },
                db.Satirlar<(long, long, double)>("SELECT Id, StockId, Miktar FROM TblTescilDevir ORDER BY Id"));
            // The first movement keeps its Id, so it was updated in place. The second one gets the
            // next Id, hareketId + 1, because it is newly inserted. This expectation relies on the
            // table handing out sequential Ids.
            Assert.Equal(new[] { (hareketId, devirId, 101L, 8d), (hareketId + 1, hareketsizId, 102L, 2d) },
                db.Satirlar<(long, long, long, double)>("SELECT Id, IslemDetayId, StockId, Miktar FROM TblBBSStockHareket WHERE IslemTipiId = 2 AND IslemId = IslemDetayId ORDER BY Id"));
            Assert.Equal(2, db.Say("SELECT COUNT(*) FROM TblBBSStockHareket"));
        }

        [Fact]
        public async Task DeleteStockHareket_And_DeleteBBSClearDevir_RemoveTheTransferItsMovementsAndItsDebit()
        {
            using var db = new Veritabani();
            // The outgoing transfer carries a withholding of 1.5, which matches the amount of the
            // two debit rows seeded below.
            var devir = new TescilDevirCikan { StockId = 100, BirimId = 3, Miktar = 7, Tip = "B", Stopaj = 1.5, IslemTarih = new DateTime(2024, 5, 4) };
            devir.Id = db.Ekle("TblTescilDevir", new { devir.StockId, devir.BirimId, devir.Miktar, devir.Tip, devir.Stopaj });
            // The transfer's own movement comes first, so each job has a row that only it removes.
            foreach (var tip in new[] { "B", "Z", "S" })
                db.Ekle("TblBBSStockHareket", new { IslemId = devir.Id, IslemDetayId = devir.Id, IslemTipiId = 2, StockId = 100, Miktar = 7.0, Tip = tip });
            db.Ekle("TblBBSUyeHareket", new { IslemId = devir.Id, IslemDetayId = devir.Id, IslemTipiId = (int)Tipler.Borclandirma, Tutar = 1.5, Tip = "B" });
            db.Ekle("TblBBSUyeHareket", new { IslemId = devir.Id, IslemDetayId = devir.Id, IslemTipiId = (int)Tipler.Borclandirma2, Tutar = 1.5, Tip = "B" });
            // A second transfer with a movement and a debit. All three of its rows must survive
            // both jobs.
            long baskaDevir = db.Ekle("TblTescilDevir", new { StockId = 100, Tip = "Z" });
            long baskaHareket = db.Ekle("TblBBSStockHareket", new { IslemId = baskaDevir, IslemDetayId = baskaDevir, IslemTipiId = 2, StockId = 100, Tip = "Z" });
            long baskaBorc = db.Ekle("TblBBSUyeHareket", new { IslemId = baskaDevir, IslemDetayId = baskaDevir, IslemTipiId = (int)Tipler.Borclandirma, Tip = "B" });

            // Calistir receives both command lists in one call, so the debit and transfer delete
            // runs together with the movement delete.
            await db.Calistir(await devir.DeleteBBSClearDevir(db.Token, db.Context), await devir.DeleteStockHareket(db.Token, db.Context));

            Assert.Equal(new[] { baskaDevir }, db.Satirlar<long>("SELECT Id FROM TblTescilDevir"));
            Assert.Equal(new[] { baskaHareket }, db.Satirlar<long>("SELECT Id FROM TblBBSStockHareket"));
            Assert.Equal(new[] { baskaBorc }, db.Satirlar<long>("SELECT Id FROM TblBBSUyeHareket"));
        }
    }
}
