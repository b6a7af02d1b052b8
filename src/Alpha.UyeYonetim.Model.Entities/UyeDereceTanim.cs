/*
 * A member grade; a member's DereceId points to it, and the grade's fee row uses the same
 * DereceId.
 */
using Telvenor.Model.General;

namespace Alpha.UyeYonetim.Model.Entities
{
    /// <summary>A member grade.</summary>
    public class UyeDereceTanim : IModelCoreBase
    {
        public long Id { get; set; }
        public string Adi { get; set; }
        public string EkleyenKullanici { get; set; }
        public DateTime? EklemeTarihi { get; set; }
        public string GuncelleyenKullanici { get; set; }
        public DateTime? GuncellemeTarihi { get; set; }
    }
}
