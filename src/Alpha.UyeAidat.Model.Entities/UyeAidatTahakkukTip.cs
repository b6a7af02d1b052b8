/*
 * A dues type; its due dates are kept in separate rows keyed by TahakkukTipId, and in the example
 * the bulk request carries objects of this type with only Id set.
 */
using Telvenor.Model.General;

namespace Alpha.UyeAidat.Model.Entities
{
    /// <summary>A dues type.</summary>
    public class UyeAidatTahakkukTip : IModelCoreBase
    {
        public long Id { get; set; }
        public string Aciklama { get; set; }
        public string EkleyenKullanici { get; set; }
        public DateTime? EklemeTarihi { get; set; }
        public string GuncelleyenKullanici { get; set; }
        public DateTime? GuncellemeTarihi { get; set; }
    }
}
