/*
 * A member's account movement; when Id is 0, its update and delete find the row by IslemId,
 * IslemDetayId, IslemTipiId and StockId, compared with IS so that null values match.
 */
using Telvenor.Model.General;

namespace Alpha.UyeYonetim.Model.ContextModel
{
    /// <summary>A member's account movement; StokSicilId is the registry that holds the movement's stock.</summary>
    public class BBSUyeHareket : IModelCoreBase
    {
        public long Id { get; set; }
        public long IslemId { get; set; }
        /// <summary>
        /// May be null; the account stock movement built from this movement stores 0 in that case.
        /// </summary>
        public long? IslemDetayId { get; set; }
        public int IslemTipiId { get; set; }
        public DateTime? Tarih { get; set; }
        public long? UyeId { get; set; }
        public long? StokSicilId { get; set; }
        public long StockId { get; set; }
        public double Miktar { get; set; }
        /// <summary>
        /// The amount of a debit movement, such as an accrual's ledger entry or a transfer's
        /// withholding.
        /// </summary>
        public double Tutar { get; set; }
        public string IslemNo { get; set; }
        public string Tip { get; set; }
        public long? KarsiIslemId { get; set; }
        public int? KarsiIslemTipiId { get; set; }
        public DateTime? TahakkukTarih { get; set; }
        public string EkleyenKullanici { get; set; }
        public DateTime? EklemeTarihi { get; set; }
        public string GuncelleyenKullanici { get; set; }
        public DateTime? GuncellemeTarihi { get; set; }
    }
}
