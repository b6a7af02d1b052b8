/*
 * The transfer from which stock movements are built: Id serves as both IslemId and IslemDetayId of
 * the transfer movement, YeniSicilID as the receiving registry and TescilTarihi as the date, while
 * Id as text becomes the IslemNo of its debit movements.
 */
using Telvenor.Model.General;

namespace Alpha.Tescil.Model.Entities
{
    /// <summary>A registration transfer: the transferred stock and the rows of each transfer category.</summary>
    public class TescilDevir : IModelCoreBase
    {
        public long Id { get; set; }
        public long? IslemTipiId { get; set; }
        public long TescilId { get; set; }
        public long? YeniSicilID { get; set; }
        public long? YeniUyelikTurId { get; set; }
        public long MalikId { get; set; }
        public DateTime? TescilTarihi { get; set; }
        /// <summary>
        /// stokFiltre skips service components on this same stock, because the transfer's own
        /// movement already carries it.
        /// </summary>
        public long StockId { get; set; }
        public long BirimId { get; set; }
        public double Miktar { get; set; }
        public DateTime? Tarih { get; set; }
        public long? UyeId { get; set; }
        public string Tip { get; set; }
        public double? Stopaj { get; set; }
        public DateTime? IslemTarih { get; set; }
        public BBSTescilDurumlari BBSTescilDurumlari { get; set; }
        /// <summary>
        /// Every list starts empty, so stokBilesen can enumerate BBSDevirBilesens without a null
        /// check unless a caller assigns null.
        /// </summary>
        public List<BBSDevirBilesen> BBSDevirBilesens { get; set; } = new List<BBSDevirBilesen>();
        public List<BBSDevirFiziki> BBSDevirFiziki { get; set; } = new List<BBSDevirFiziki>();
        public List<BBSDevirOdunclu> BBSDevirOdunclus { get; set; } = new List<BBSDevirOdunclu>();
        public List<BBSDevirOdunclu> BBSDevirOdunclu { get; set; } = new List<BBSDevirOdunclu>();
        public List<BBSDevirIsciGercek> BBSDevirIsciGerceks { get; set; } = new List<BBSDevirIsciGercek>();
        public List<BBSDevirIsciGercek> BBSDevirIsciGercek { get; set; } = new List<BBSDevirIsciGercek>();
        public List<BBSDevirIsverenLer> BBSDevirIsverenLers { get; set; } = new List<BBSDevirIsverenLer>();
        public List<BBSDevirMeslekticarethane> BBSDevirMeslekTicarethanes { get; set; } = new List<BBSDevirMeslekticarethane>();
        public List<BBSDevirMeslekticarethane> BBSDevirMeslekTicarethane { get; set; } = new List<BBSDevirMeslekticarethane>();
        public string EkleyenKullanici { get; set; }
        public DateTime? EklemeTarihi { get; set; }
        public string GuncelleyenKullanici { get; set; }
        public DateTime? GuncellemeTarihi { get; set; }
    }
}
