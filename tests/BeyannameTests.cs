using Alpha.Tescil.Model.Entities;
using Alpha.UyeYonetim.Model.ContextModel;
using Xunit;

namespace Alpha.UyeYonetim.Context.Tests
{
    public class BeyannameTests
    {
        [Fact]
        public async Task Insert_WritesTheDeclarationItsTotalsAndTheLineMovement()
        {
            using var db = new Veritabani();
            var beyanname = new TescilBeyanname
            {
                TescilNo = 41, TescilTipId = 1, TescilTarihi = new DateTime(2024, 3, 10), SicilId = 7, SicilAltId = 8,
                TopTescil = 100, TopGecikme = 0, ToplamSoh = 30,
                BeyannaneDetays = new List<TescilBeyannameDetay> { new TescilBeyannameDetay { UrunId = 5, Miktar = 150, FatMusTarih = new DateTime(2024, 3, 1) } }
            };

            await db.Calistir(await beyanname.Insert(db.Token, db.Context));

            long id = db.Say("SELECT Id FROM TblTescilBeyanname WHERE TescilNo = 41");
            var hareketler = db.Satirlar<BBSUyeHareket>("SELECT * FROM TblBBSUyeHareket WHERE IslemId = @id ORDER BY IslemTipiId", new { id });
            Assert.Equal(new[] { (int)Tipler.TESCIL, (int)Tipler.SOH, (int)Tipler.bsUyeTescilTip }, hareketler.Select(x => x.IslemTipiId));
            Assert.Equal(new[] { 100d, 30d }, hareketler.Take(2).Select(x => x.Tutar));
            Assert.Equal((5L, 150d), (hareketler[2].StockId, hareketler[2].Miktar));
        }
    }
}
