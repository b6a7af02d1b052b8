namespace Alpha.UyeYonetim.Model.ContextModel
{
    /// <summary>A service component of a transaction type, with its quantity.</summary>
    public struct BBSIslemBilesen
    {
        public long? IslemTipiId { get; set; }
        public bool SwPasifKon { get; set; }
        public long StockId { get; set; }
        public double Miktar { get; set; }
    }
}
