/*
 * The declaration header whose values the movement builders copy into each line's member
 * movements: Id becomes IslemId, TescilNo the IslemNo text, SicilId the receiving member,
 * SicilAltId the registry that holds the stock, and TescilTarihi the date.
 */
using Telvenor.Model.General;

namespace Alpha.Tescil.Model.Entities
{
    /// <summary>A registration declaration: its header, totals and lines.</summary>
    public class TescilBeyanname : IModelCoreBase
    {
        public long Id { get; set; }
        public long TescilNo { get; set; }
        public long TescilTipId { get; set; }
        public long? IslemTipiId { get; set; }
        public DateTime? TescilTarihi { get; set; }
        public long? SicilId { get; set; }
        public long? SicilAltId { get; set; }
        public long? SatisSekliId { get; set; }
        public long? HareketYilId { get; set; }
        public long? HareketAyId { get; set; }
        public double Uyelik { get; set; }
        public double TopTescil { get; set; }
        public double TopGecikme { get; set; }
        public double ToplamSoh { get; set; }
        public double TopGecAmme { get; set; }
        public double TopStopaj { get; set; }
        public double DevamKonut { get; set; }
        public double DevamHizmet { get; set; }
        public double? Atanmamis { get; set; }
        public DateTime? AtanmamisFatTar { get; set; }
        /// <summary>
        /// When this is null, stokFiltre accepts every service component; otherwise it drops
        /// components whose stock is one of these lines' UrunId.
        /// </summary>
        public List<TescilBeyannameDetay> BeyannaneDetays { get; set; }
        public string EkleyenKullanici { get; set; }
        public DateTime? EklemeTarihi { get; set; }
        public string GuncelleyenKullanici { get; set; }
        public DateTime? GuncellemeTarihi { get; set; }

        /// <summary>The date of the registration's continuation movements.</summary>
        public DateTime? sicilTipTar => TescilTarihi;
    }
}
