/*
 * A transfer's component stock; stokBilesen turns each one into a stock movement with this Id as
 * IslemId and this StockId, leaving its quantity to be filled in later.
 */
using Telvenor.Model.General;

namespace Alpha.Tescil.Model.Entities
{
    /// <summary>A component stock of a transfer.</summary>
    public class BBSDevirBilesen : IModelCoreBase
    {
        public long Id { get; set; }
        public long StockId { get; set; }
        public string EkleyenKullanici { get; set; }
        public DateTime? EklemeTarihi { get; set; }
        public string GuncelleyenKullanici { get; set; }
        public DateTime? GuncellemeTarihi { get; set; }
    }
}
