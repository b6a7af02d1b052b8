namespace Alpha.UyeYonetim.Model.ContextModel
{
    /// <summary>A registry; SaSicilTipId is a General.StokSicilTur.</summary>
    public class BBSSicil
    {
        public int? SaSicilTipId { get; set; }
    }
}
