/*
 * A transfer's physical row becomes one bsStokFizikiDevir stock movement: this Id as IslemId,
 * StockId as the stock, SicilId as the holding registry and Miktar as the quantity.
 */
using Telvenor.Model.General;

namespace Alpha.Tescil.Model.Entities
{
    /// <summary>The physical row of a transfer component.</summary>
    public class BBSDevirFiziki : IModelCoreBase
    {
        public long Id { get; set; }
        public long BBSDevirBilesenId { get; set; }
        public long StockId { get; set; }
        public long? SicilId { get; set; }
        public double Miktar { get; set; }
        public string EkleyenKullanici { get; set; }
        public DateTime? EklemeTarihi { get; set; }
        public string GuncelleyenKullanici { get; set; }
        public DateTime? GuncellemeTarihi { get; set; }
    }
}
