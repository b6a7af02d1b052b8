namespace Alpha.UyeAidat.Model.ViewModel
{
    /// <summary>A dues type with a due date.</summary>
    public class VwUyeAidatTahakkukTipTarih
    {
        public long TahakkukTipId { get; set; }
        public DateTime SonOdemeTarih { get; set; }
        public string TahakkukTip { get; set; }
    }
}
