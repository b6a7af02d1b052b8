namespace Alpha.UyeYonetim.Model.ContextModel
{
    /// <summary>A stock link from a giving registry (SicilId) to a receiving one (SicilIdAl).</summary>
    public struct BBSStockle
    {
        public long StockId { get; set; }
        public long? SicilId { get; set; }
        public long? SicilIdAl { get; set; }
        public double? MiktarHesap { get; set; }
    }
}
