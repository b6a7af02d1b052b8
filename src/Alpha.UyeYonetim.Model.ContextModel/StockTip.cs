/*
 * Names stock types; the only value, tmu, equals 1.
 */
namespace Alpha.UyeYonetim.Model.ContextModel
{
    /// <summary>Stock types.</summary>
    public enum StockTip
    {
        tmu = 1
    }
}
