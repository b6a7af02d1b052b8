/*
 * Holds an employer row of a transfer: the stock, the optional registry that holds it and its
 * quantity, along with the fields recording who added or updated it and when.
 */
using Telvenor.Model.General;

namespace Alpha.Tescil.Model.Entities
{
    /// <summary>An employer row of a transfer.</summary>
    public class BBSDevirIsverenLer : IModelCoreBase
    {
        public long Id { get; set; }
        public long StockId { get; set; }
        public long? SicilId { get; set; }
        public double Miktar { get; set; }
        public string EkleyenKullanici { get; set; }
        public DateTime? EklemeTarihi { get; set; }
        public string GuncelleyenKullanici { get; set; }
        public DateTime? GuncellemeTarihi { get; set; }
    }
}
