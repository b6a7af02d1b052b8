/*
 * A member's dues accrual; its ledger entry takes Id as IslemId, SicilId as the member, TahakkukNo
 * as IslemNo and OdemeTarihi as the date, and is found again by IslemId and IslemTipiId.
 */
using Telvenor.Model.General;

namespace Alpha.UyeAidat.Model.Entities
{
    /// <summary>A member's dues accrual.</summary>
    public class UyeAidatTahakkuk : IModelCoreBase
    {
        /// <summary>
        /// Used together with the movement type to decide whether an existing ledger entry's Id is
        /// reused or the entry is new, with Id 0.
        /// </summary>
        public long Id { get; set; }
        public string TahakkukNo { get; set; }
        public int TahakkukTur { get; set; }
        public long? TahakkukTipId { get; set; }
        public long SicilId { get; set; }
        public int Yil { get; set; }
        public DateTime? TahakkukTarihi { get; set; }
        public DateTime? ParcalanmaTarihi { get; set; }
        /// <summary>
        /// Dates the ledger entry that bBSUyeHareketKontrol builds; TahakkukTarihi is not used for
        /// that entry.
        /// </summary>
        public DateTime? OdemeTarihi { get; set; }
        public double? TahakkukTutari { get; set; }
        public double? GecikmeTutari { get; set; }
        public double? OdemeTutari { get; set; }
        public bool? OdemeDurumu { get; set; }
        public string TahakkukAciklama { get; set; }
        public double TopAidat { get; set; }
        public double TopAidatGecikme { get; set; }
        public double TopTugAideatGecikme { get; set; }
        public double TopTugeskon { get; set; }
        public string EkleyenKullanici { get; set; }
        public DateTime? EklemeTarihi { get; set; }
        public string GuncelleyenKullanici { get; set; }
        public DateTime? GuncellemeTarihi { get; set; }
    }
}
