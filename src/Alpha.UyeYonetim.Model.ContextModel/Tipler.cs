namespace Alpha.UyeYonetim.Model.ContextModel
{
    /// <summary>
    /// Movement types. Members that name the same movement share its value, so that what one job
    /// writes under one name the next job finds under the other.
    /// </summary>
    public enum Tipler
    {
        TESCIL = 1,
        ResmSenedFarki = TESCIL,
        TESCIL_GECIKME = 2,
        ResmiGecikmeFarki = TESCIL_GECIKME,
        SOH = 3,
        Soh = SOH,
        TESCIL_AMME_GECIKME = 4,
        GecPrimAmmePayi = TESCIL_AMME_GECIKME,
        UyeAidatTahakkuk = 5,
        LISAN_AIDAT = UyeAidatTahakkuk,
        UyeAidatTahakkukGecikme = 6,
        LISANS_AIDAT_GEC = UyeAidatTahakkukGecikme,
        Stopaj = 7,
        Borclandirma = Stopaj,
        Borclandirma2 = 8,
        TUGAK = 9,
        TESKON = 10,
        bsUyeTescilTip = 11,
        bsBilesenHizmetTip = 12,
        bsAtanmamisHizmetTip = 13,
        bsDevamKonutTip = 14,
        bsDevamHizmetTip = 15,
        bsStokDevirTip = 16,
        bsStokBilesenDevir = 17,
        bsStokFizikiDevir = 18,
        bsStokOdunclukDevir = 19,
        bsStokIsciGercekDevir = 20,
        bsStokMeslektmuDevir = 21,
        // The declaration's own withholding total, apart from a line's Stopaj.
        STOPAJ = 22
    }
}
