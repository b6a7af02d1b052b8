/*
 * Tests the declaration jobs through one fresh Veritabani per test. Each job method is awaited,
 * and it returns the commands it built. db.Calistir runs those commands. The tests then read the
 * tables back with db.Say for a scalar and db.Satirlar for rows, and compare the result with
 * values traced from the fixed declaration and line below. Tanimlar seeds the component, stock
 * link and product rows that the line's stock-movement jobs read. Tests that need those movements
 * call it before building anything.
 */
using Alpha.Tescil.Model.Entities;
using Alpha.UyeYonetim.Model.ContextModel;
using Dapper;
using Xunit;

namespace Alpha.UyeYonetim.Context.Tests
{
    /// <summary>Jobs 1-5: a registration's member movement, a line's movements, and a declaration's insert, update and delete.</summary>
    public class BeyannameTests
    {
        /// <summary>
        /// Urun and Hizmet are stock Ids. IslemTipi is the declaration's type, which Tanimlar's
        /// component row must match for Hizmet to be picked up.
        /// </summary>
        const long Urun = 5, Hizmet = 9, IslemTipi = 3;

        /// <summary>
        /// Beyanname returns a declaration whose totals the assertions trace: TopTescil 100,
        /// TopGecikme 20, ToplamSoh 30 and TopGecAmme 4. Its Id stays at its default, so tests that
        /// need the stored Id set it themselves.
        /// </summary>
        static TescilBeyanname Beyanname(params TescilBeyannameDetay[] detaylar) => new TescilBeyanname
        {
            TescilNo = 41, TescilTipId = 1, IslemTipiId = IslemTipi, TescilTarihi = new DateTime(2024, 3, 10), SicilId = 7, SicilAltId = 8,
            TopTescil = 100, TopGecikme = 20, ToplamSoh = 30, TopGecAmme = 4, DevamHizmet = 5,
            BeyannaneDetays = detaylar.ToList()
        };

        /// <summary>
        /// The line's Id 60 comes back as the movement's IslemDetayId. Its invoice date of 1 March
        /// is earlier than the registration date of 10 March.
        /// </summary>
        static TescilBeyannameDetay Detay() => new TescilBeyannameDetay { Id = 60, UrunId = Urun, Miktar = 150, FatMusTarih = new DateTime(2024, 3, 1) };

        /// <summary>A service component of the type, a stock link of the sub-registry with an account factor, and the product's definition.</summary>
        static void Tanimlar(Veritabani db)
        {
            // A component with quantity 2 for the declaration's type. The StokHareket test expects
            // it as the single member movement and later changes its quantity to 4.
            db.Ekle("TblBBSIslemBilesen", new { IslemTipiId = IslemTipi, SwPasifKon = false, StockId = Hizmet, Miktar = 2d });
            // SicilIdAl 8 matches the declaration's SicilAltId. MiktarHesap 3 turns the line's
            // quantity into the 450 account movement (150 × 3).
            db.Ekle("TblBBSStockle", new { StockId = Urun, SicilId = 1, SicilIdAl = 8, MiktarHesap = 3d });
            db.Ekle("TblBBSStockTanim", new { Id = Urun, SaNtcId = 1 });
        }

        [Fact]
        public async Task Insert_WritesTheDeclarationItsTotalsAndTheLineMovement()
        {
            using var db = new Veritabani();
            var beyanname = Beyanname(Detay());
            // With the delay total at 0, no delay movement is expected. The four ordered types
            // below therefore hold three totals plus the line's movement.
            beyanname.TopGecikme = 0;

            await db.Calistir(await beyanname.Insert(db.Token, db.Context));

            // The declaration's Id is found by its TescilNo 41, because Insert is not relied on to
            // set it on the object.
            long id = db.Say("SELECT Id FROM TblTescilBeyanname WHERE TescilNo = 41");
            var hareketler = db.Satirlar<BBSUyeHareket>("SELECT * FROM TblBBSUyeHareket WHERE IslemId = @id ORDER BY IslemTipiId", new { id });
            // Rows are ordered by IslemTipiId, so the line's movement type sorts after the three
            // total types.
            Assert.Equal(new[] { (int)Tipler.TESCIL, (int)Tipler.SOH, (int)Tipler.TESCIL_AMME_GECIKME, (int)Tipler.bsUyeTescilTip }, hareketler.Select(x => x.IslemTipiId));
            Assert.Equal(new[] { 100d, 30d, 4d }, hareketler.Take(3).Select(x => x.Tutar));
            // No Tanimlar rows exist here, so the line's movement carries the product itself:
            // quantity 150, with the line Id 60 as its IslemDetayId.
            Assert.Equal((Urun, 150d, 60L), (hareketler[3].StockId, hareketler[3].Miktar, hareketler[3].IslemDetayId.Value));
        }

        [Fact]
        public async Task Tescil_CreatesUpdatesAndDeletesTheRegistrationMovement()
        {
            using var db = new Veritabani();
            var tescil = Beyanname();
            tescil.Id = 12;
            tescil.Uyelik = 250;

            // The false passed here and to TescilGuncelle is the same flag for both calls. The
            // update with Uyelik 275 must rewrite the created row rather than add a second one,
            // which Assert.Single checks.
            await db.Calistir(await tescil.TescilOlustur(db.Token, db.Context, false));
            tescil.Uyelik = 275;
            await db.Calistir(await tescil.TescilGuncelle(db.Token, db.Context, false));

            var hareket = Assert.Single(db.Satirlar<BBSUyeHareket>("SELECT * FROM TblBBSUyeHareket"));
            // IslemId is the declaration's Id 12, Tutar is the updated Uyelik, and UyeId comes
            // from SicilId 7.
            Assert.Equal((12L, (int)Tipler.bsUyeTescilTip, 275d, 7L), (hareket.IslemId, hareket.IslemTipiId, hareket.Tutar, hareket.UyeId.Value));

            await db.Calistir(await tescil.TescilSil(db.Token, db.Context));
            Assert.Equal(0, db.Say("SELECT COUNT(*) FROM TblBBSUyeHareket"));
        }

        [Fact]
        public async Task StokHareket_WritesTheLineMovementWithItsAccountAndContinuationThenUpdatesAndDeletesIt()
        {
            using var db = new Veritabani();
            Tanimlar(db);
            var beyanname = Beyanname();
            beyanname.Id = 12;
            var detay = Detay();

            await db.Calistir(await detay.StokHareketOlustur(beyanname, db.Token, db.Context, false));

            // The service component is dated by the registration, after the line's invoice date, so it is the movement written.
            var hareket = Assert.Single(db.Satirlar<BBSUyeHareket>("SELECT * FROM TblBBSUyeHareket"));
            // Only the service component appears as a member movement. The product's own quantity
            // goes to the stock table instead.
            Assert.Equal((Hizmet, 2d, (int)Tipler.bsBilesenHizmetTip), (hareket.StockId, hareket.Miktar, hareket.IslemTipiId));
            var stok = db.Satirlar<BBSStockHareket>("SELECT * FROM TblBBSStockHareket ORDER BY Id");
            // Both stock rows charge sub-registry 8 (SicilAltId) and member 7 (SicilId). The first
            // is the account movement of 450 = 150 × MiktarHesap 3.
            Assert.Equal(new[] { (Urun, 450d, true, 8L, 7L), (Urun, 15d, false, 8L, 7L) },
                stok.Select(x => (x.StockId, x.Miktar, x.Hesap, x.StokSicilId.Value, x.UyeSicilId.Value)));
            Assert.Equal((int)Tipler.bsDevamHizmetTip, stok[1].IslemTipiId);

            // The component quantity is changed straight in the table, so the following update has
            // to re-read the definitions rather than reuse the earlier result.
            db.Baglanti.Execute("UPDATE TblBBSIslemBilesen SET Miktar = 4");
            await db.Calistir(await detay.StokHareketGuncelle(beyanname, db.Token, db.Context, false));
            Assert.Equal(4d, Assert.Single(db.Satirlar<BBSUyeHareket>("SELECT * FROM TblBBSUyeHareket")).Miktar);

            await db.Calistir(await detay.StokHareketSil(beyanname, db.Token, db.Context));
            Assert.Equal(0, db.Say("SELECT COUNT(*) FROM TblBBSUyeHareket"));
        }

        [Fact]
        public async Task BeyannameGuncelle_RewritesTheDeclarationAndItsStoredMovements()
        {
            using var db = new Veritabani();
            Tanimlar(db);
            var beyanname = Beyanname(Detay());
            await db.Calistir(await beyanname.Insert(db.Token, db.Context));
            // The stored Id is read back before the update, because BeyannameGuncelle has to find
            // the declaration and its movements by Id.
            beyanname.Id = db.Say("SELECT Id FROM TblTescilBeyanname");
            beyanname.TopTescil = 110;
            beyanname.ToplamSoh = 35;
            beyanname.TopGecAmme = 6;

            await db.Calistir(await TransactionExtention.BeyannameGuncelle(beyanname, db.Token, db.Context, false));

            // Types up to 4 are the total movements. The expected 20 is TopGecikme, left unchanged
            // here, alongside the three updated totals.
            var hareketler = db.Satirlar<BBSUyeHareket>("SELECT * FROM TblBBSUyeHareket WHERE IslemTipiId <= 4 ORDER BY IslemTipiId");
            Assert.Equal(new[] { 110d, 20d, 35d, 6d }, hareketler.Select(x => x.Tutar));
            Assert.Equal(110d, db.Say("SELECT TopTescil FROM TblTescilBeyanname"));
            // The line's service movement is still one row after the update, not duplicated.
            Assert.Equal(1, db.Say("SELECT COUNT(*) FROM TblBBSUyeHareket WHERE IslemTipiId = @tip", new { tip = (int)Tipler.bsBilesenHizmetTip }));
        }

        [Fact]
        public async Task Delete_RemovesTheDeclarationItsTotalsAndItsLineMovement()
        {
            using var db = new Veritabani();
            Tanimlar(db);
            var beyanname = Beyanname(Detay());
            await db.Calistir(await beyanname.Insert(db.Token, db.Context));
            beyanname.Id = db.Say("SELECT Id FROM TblTescilBeyanname");
            // Another declaration's line whose Id equals this declaration's Id, with its withholding.
            var digerSatir = Detay();
            // This line belongs to the second declaration, but its Id equals the first
            // declaration's Id. The withholding row added next therefore shares IslemId with the
            // first declaration. Delete must remove the first declaration's rows without touching
            // that one.
            digerSatir.Id = beyanname.Id;
            await db.Calistir(await Beyanname(digerSatir).Insert(db.Token, db.Context));
            db.Ekle("TblBBSUyeHareket", new { IslemId = beyanname.Id, IslemTipiId = (int)Tipler.Stopaj, Tutar = 9d });

            await db.Calistir(await beyanname.Delete(db.Token, db.Context));

            // The count of 1 is the second declaration, which the deletion leaves in place.
            Assert.Equal(1, db.Say("SELECT COUNT(*) FROM TblTescilBeyanname"));
            Assert.Equal(0, db.Say("SELECT COUNT(*) FROM TblBBSUyeHareket WHERE IslemId = @Id AND IslemTipiId <> @tip", new { beyanname.Id, tip = (int)Tipler.Stopaj }));
            // The withholding's amount of 9 shows the row survived.
            Assert.Equal(9d, db.Say("SELECT Tutar FROM TblBBSUyeHareket WHERE IslemId = @Id AND IslemTipiId = @tip", new { beyanname.Id, tip = (int)Tipler.Stopaj }));
        }
    }
}
