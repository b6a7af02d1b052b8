/*
 * A grade's fee; the example inserts one with only DereceId and Ucret 1200, which leaves
 * TahakkukTipId null.
 */
using Telvenor.Model.General;

namespace Alpha.UyeAidat.Model.Entities
{
    /// <summary>The fee of a grade for a dues type.</summary>
    public class UyeAidatDereceUcret : IModelCoreBase
    {
        public long? DereceId { get; set; }
        public long? TahakkukTipId { get; set; }
        public double Ucret { get; set; }
        public string EkleyenKullanici { get; set; }
        public DateTime? EklemeTarihi { get; set; }
        public string GuncelleyenKullanici { get; set; }
        public DateTime? GuncellemeTarihi { get; set; }
    }
}
