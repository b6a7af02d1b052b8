/*
 * A product's component definition row, holding only an optional stock reference and the fields
 * recording who added or updated it and when.
 */
using Telvenor.Model.General;

namespace Alpha.Tescil.Model.Entities
{
    /// <summary>A component row of a product's component definition.</summary>
    public class Bilesen : IModelCoreBase
    {
        public long? StockId { get; set; }
        public string EkleyenKullanici { get; set; }
        public DateTime? EklemeTarihi { get; set; }
        public string GuncelleyenKullanici { get; set; }
        public DateTime? GuncellemeTarihi { get; set; }
    }
}
