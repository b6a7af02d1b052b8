/*
 * One declaration line; its Id becomes the IslemDetayId of the line's movements and its UrunId the
 * StockId of the line's own member movement.
 */
using Telvenor.Model.General;

namespace Alpha.Tescil.Model.Entities
{
    /// <summary>One line of a declaration: a product, its quantity and its withholding.</summary>
    public class TescilBeyannameDetay : IModelCoreBase
    {
        public long Id { get; set; }
        public long BeyannameId { get; set; }
        public long? IslemTipiId { get; set; }
        public long UrunId { get; set; }
        public long BirimId { get; set; }
        /// <summary>
        /// The quantity of the line's own member movement.
        /// </summary>
        public double Miktar { get; set; }
        public int? Adet { get; set; }
        public double Stopaj { get; set; }
        public long? SicilAltId { get; set; }
        public long? SatisSekliAltId { get; set; }
        /// <summary>
        /// Dates the line's own bsUyeTescilTip member movement; the line's other movements take the
        /// header's TescilTarihi instead.
        /// </summary>
        public DateTime? FatMusTarih { get; set; }
        public int? MahsulYili { get; set; }
        public string EkleyenKullanici { get; set; }
        public DateTime? EklemeTarihi { get; set; }
        public string GuncelleyenKullanici { get; set; }
        public DateTime? GuncellemeTarihi { get; set; }
    }
}
