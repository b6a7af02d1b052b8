using Telvenor.Model.General;

namespace Alpha.Tescil.Model.Entities
{
    /// <summary>A registration type; UstTip "A" sends the entry to the header's member.</summary>
    public class TescilTipTanim : IModelCoreBase
    {
        public long Id { get; set; }
        public int SwUyelikMi { get; set; }
        public string UstTip { get; set; }
        public string EkleyenKullanici { get; set; }
        public DateTime? EklemeTarihi { get; set; }
        public string GuncelleyenKullanici { get; set; }
        public DateTime? GuncellemeTarihi { get; set; }
    }
}
