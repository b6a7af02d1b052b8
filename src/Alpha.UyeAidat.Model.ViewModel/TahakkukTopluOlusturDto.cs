/*
 * A request to accrue dues for many members at once; the example fills only Yil, SicilNoList and
 * TahakkukTipList, and the members and types in those lists carry only their Ids.
 */
using Alpha.UyeAidat.Model.Entities;
using Alpha.UyeYonetim.Model.Entities;

namespace Alpha.UyeAidat.Model.ViewModel
{
    /// <summary>The request of a bulk dues accrual.</summary>
    public class TahakkukTopluOlusturDto
    {
        public bool TumUyeler { get; set; }
        public List<UyeUyeTanim> SicilNoList { get; set; }
        public List<UyeAidatTahakkukTip> TahakkukTipList { get; set; }
        public int Yil { get; set; }
        public DateTime? TahakkukTarihi { get; set; }
        public long? TahakkukTipId { get; set; }
        public double? TahakkukTutari { get; set; }
        public string TahakkukAciklama { get; set; }
    }
}
