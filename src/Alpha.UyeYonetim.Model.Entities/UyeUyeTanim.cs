/*
 * A member; the example inserts it with UyeSicilNo, FirmaUnvani and DereceId, then passes objects
 * holding only Id in the bulk accrual request.
 */
using Telvenor.Model.General;

namespace Alpha.UyeYonetim.Model.Entities
{
    /// <summary>A member.</summary>
    public class UyeUyeTanim : IModelCoreBase
    {
        public long Id { get; set; }
        public string UyeSicilNo { get; set; }
        public string FirmaUnvani { get; set; }
        public long? DereceId { get; set; }
        public string EkleyenKullanici { get; set; }
        public DateTime? EklemeTarihi { get; set; }
        public string GuncelleyenKullanici { get; set; }
        public DateTime? GuncellemeTarihi { get; set; }
    }
}
