namespace Alpha.UyeYonetim.Model.ContextModel
{
    /// <summary>Stock movement types; the names of one movement share its value.</summary>
    public enum StokHareketTipler
    {
        /// <summary>A declaration line's movements.</summary>
        Tescil = 1,
        Urun = Tescil,
        TescilBeyanname = Tescil,

        /// <summary>A transfer's movement.</summary>
        Devir = 2,
        DevirHareketi = Devir,
        DevirBedel = Devir
    }
}
