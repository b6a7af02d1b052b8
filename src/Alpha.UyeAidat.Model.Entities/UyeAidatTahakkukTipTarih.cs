/*
 * Links a due date to a dues type through TahakkukTipId; the example stores one date for each
 * installment type, 30 June and 31 December.
 */
using Telvenor.Model.General;

namespace Alpha.UyeAidat.Model.Entities
{
    /// <summary>A due date of a dues type.</summary>
    public class UyeAidatTahakkukTipTarih : IModelCoreBase
    {
        public long TahakkukTipId { get; set; }
        public DateTime SonOdemeTarih { get; set; }
        public string EkleyenKullanici { get; set; }
        public DateTime? EklemeTarihi { get; set; }
        public string GuncelleyenKullanici { get; set; }
        public DateTime? GuncellemeTarihi { get; set; }
    }
}
