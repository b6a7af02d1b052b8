/*
 * A stock movement row written by the movement builders; one with IslemId 0 is inserted against
 * @RMasterId, the new Id of a record inserted earlier in the same command list.
 */
using Telvenor.Model.General;

namespace Alpha.UyeYonetim.Model.ContextModel
{
    /// <summary>A stock movement; with Hesap it is an account movement from StokSicilId to UyeSicilId.</summary>
    public class BBSStockHareket : IModelCoreBase
    {
        public long Id { get; set; }
        public long IslemId { get; set; }
        public long IslemDetayId { get; set; }
        public int IslemTipiId { get; set; }
        public long StockId { get; set; }
        public long BirimId { get; set; }
        /// <summary>
        /// For an account movement this is the member movement's quantity times the link factor,
        /// for example 1200 × 0.5 = 600.
        /// </summary>
        public double Miktar { get; set; }
        public decimal Miktar2 { get; set; }
        public DateTime? TescilTarih { get; set; }
        public DateTime? FaturaTarih { get; set; }
        public DateTime? Tarih { get; set; }
        public long? UyeId { get; set; }
        public long? StokSicilId { get; set; }
        public long? UyeSicilId { get; set; }
        public string IslemNo { get; set; }
        public string Aciklama { get; set; }
        public string Tip { get; set; }
        public bool Bilesen { get; set; }
        /// <summary>
        /// True for the account movements built by hesapHareketEkle, and for continuation movements
        /// when the stock definition's SaNtcId is 2.
        /// </summary>
        public bool Hesap { get; set; }
        public long? AyDonem { get; set; }
        public long? YilDonem { get; set; }
        public int? MahsulYili { get; set; }
        /// <summary>
        /// Set only for trade house transfer rows, from the stock type their caller passes in.
        /// </summary>
        public long? StockTipGrupId { get; set; }
        public string EkleyenKullanici { get; set; }
        public DateTime? EklemeTarihi { get; set; }
        public string GuncelleyenKullanici { get; set; }
        public DateTime? GuncellemeTarihi { get; set; }
    }
}
