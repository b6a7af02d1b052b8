using Telvenor.Data;
using Alpha.Tescil.Model.Entities;
using Alpha.UyeAidat.Model.Entities;
using Alpha.UyeYonetim.Model.ContextModel;

namespace Alpha.UyeYonetim.Context
{
    /// <summary>
    /// The movement builders that the other parts call: member and stock movements of a
    /// declaration line and of a transfer, and the commands that write them.
    /// </summary>
    public static partial class TransactionExtention
    {
        // A member movement built without an Id is addressed by its identifying values.
        private const string hareketKimlik = " WHERE IslemId IS @IslemId AND IslemDetayId IS @IslemDetayId AND IslemTipiId IS @IslemTipiId AND StockId IS @StockId";

        /// <summary>
        /// The insert of a movement. A movement of a record not saved yet (IslemId 0) is linked to
        /// the record's new Id, which the record's own insert publishes as RMasterId earlier in the
        /// same list.
        /// </summary>
        private static TSqlExec insertTSql(BBSStockHareket hareket) => insertTSql(hareket, hareket.IslemId);

        private static TSqlExec insertTSql(Telvenor.Model.General.IModelCoreBase hareket, long islemId) => new TSqlExec
        {
            Command = islemId == 0 ? hareket.TakeInsertCommand().Replace("@IslemId", "@RMasterId") : hareket.TakeInsertCommand(),
            Item = hareket
        };

        #region Tescil

        /// <summary>
        /// The line's own member movement: its product and quantity, dated by the line's invoice
        /// date.
        /// </summary>
        private static List<BBSUyeHareket> stokHareket(this TescilBeyanname masterinfo, TescilBeyannameDetay detay)
        {
            var hareket = masterinfo.stokHareket(detay.Miktar, detay, Tipler.bsUyeTescilTip, detay.UrunId);
            hareket.Tarih = detay.FatMusTarih;
            return new List<BBSUyeHareket> { hareket };
        }

        /// <summary>
        /// A member movement of the line for one stock, dated by the registration: the header's
        /// member receives the quantity, and the header's sub-registry holds the stock.
        /// </summary>
        private static BBSUyeHareket stokHareket(this TescilBeyanname masterinfo, double miktar, TescilBeyannameDetay detay, Tipler tip, long stockId)
        {
            return new BBSUyeHareket()
            {
                IslemId = masterinfo.Id,
                IslemDetayId = detay.Id,
                IslemTipiId = Convert.ToInt32(tip),
                Tarih = masterinfo.TescilTarihi,
                UyeId = masterinfo.SicilId,
                StokSicilId = masterinfo.SicilAltId,
                StockId = stockId,
                Miktar = miktar,
                IslemNo = masterinfo.TescilNo.ToString(),
                Tip = "B"
            };
        }

        /// <summary>
        /// A service component applies to every stock but the products of the declaration's own
        /// lines, which the lines' movements carry.
        /// </summary>
        private static bool stokFiltre(this TescilBeyanname masterinfo, long stockId) =>
            masterinfo.BeyannaneDetays == null || !masterinfo.BeyannaneDetays.Any(x => x.UrunId == stockId);

        private static Task<TSqlExec> add(this BBSUyeHareket hareket) => Task.FromResult(insertTSql(hareket, hareket.IslemId));

        private static Task<TSqlExec> update(this BBSUyeHareket hareket) => Task.FromResult(new TSqlExec
        {
            Command = hareket.Id != 0 ? hareket.TakeUpdateCommand() : hareket.TakeUpdateCommand().Replace(" WHERE Id = @Id", hareketKimlik),
            Item = hareket
        });

        private static Task<TSqlExec> delete(this BBSUyeHareket hareket) => Task.FromResult(new TSqlExec
        {
            Command = hareket.Id != 0 ? hareket.TakeDeleteCommand() : hareket.TakeDeleteCommand().Replace(" WHERE Id = @Id", hareketKimlik),
            Item = hareket
        });

        /// <summary>
        /// The account movement of a member movement's stock: the registry holding the stock gives
        /// the quantity, scaled by the link's account factor, to the member.
        /// </summary>
        private static Task<TSqlExec> hesapHareketEkle(this BBSUyeHareket hareket, double miktarHesap)
        {
            return new BBSStockHareket()
            {
                IslemId = hareket.IslemId,
                IslemDetayId = hareket.IslemDetayId.GetValueOrDefault(),
                IslemTipiId = hareket.IslemTipiId,
                StockId = hareket.StockId,
                Miktar = hareket.Miktar * miktarHesap,
                Tarih = hareket.Tarih,
                StokSicilId = hareket.StokSicilId,
                UyeSicilId = hareket.UyeId,
                IslemNo = hareket.IslemNo,
                Tip = hareket.Tip,
                Hesap = true
            }.addtsql();
        }

        /// <summary>
        /// The continuation stock movement of an account movement: the same parties and stock,
        /// under the continuation type, for the continuation quantity scaled by the link's
        /// account factor.
        /// </summary>
        private static Task<TSqlExec> devamStok(this BBSStockHareket hesap, DateTime? tarih, Tipler tip, double miktar, double? miktarHesap) =>
            devamHareket(hesap, tarih, tip, miktar * miktarHesap.GetValueOrDefault(1), false).addtsql();

        /// <summary>
        /// The continuation account movement of an account movement; it is kept on account when
        /// the stock's definition keeps accounts (SaNtcId 2).
        /// </summary>
        private static Task<TSqlExec> devamHesap(this BBSStockHareket hesap, DateTime? tarih, Tipler tip, double miktar, int? saNtcId) =>
            devamHareket(hesap, tarih, tip, miktar, saNtcId == 2).addtsql();

        private static BBSStockHareket devamHareket(BBSStockHareket hesap, DateTime? tarih, Tipler tip, double miktar, bool hesapMi)
        {
            return new BBSStockHareket()
            {
                IslemId = hesap.IslemId,
                IslemDetayId = hesap.IslemDetayId,
                IslemTipiId = Convert.ToInt32(tip),
                StockId = hesap.StockId,
                Miktar = miktar,
                Tarih = tarih,
                StokSicilId = hesap.StokSicilId,
                UyeSicilId = hesap.UyeSicilId,
                IslemNo = hesap.IslemNo,
                Tip = hesap.Tip,
                Hesap = hesapMi
            };
        }

        #endregion Tescil

        #region devir

        private static Task<TSqlExec> addtsql(this BBSStockHareket hareket) => Task.FromResult(insertTSql(hareket));

        private static async Task<TSqlExec> addOrUpdatetsql(this BBSStockHareket hareket, TSqlContext dbcontext) =>
            await (await hareket.addtsql()).addOrUpdatetsql(dbcontext);

        private static TSqlExec deleteDevirStok(this BBSStockHareket hareket) => new TSqlExec
        {
            Command = hareket.TakeDeleteCommand(),
            Item = hareket
        };

        /// <summary>The insert of the stock movement that the command carries.</summary>
        private static Task<TSqlExec> add(this TSqlExec exec) => Task.FromResult(insertTSql((BBSStockHareket)exec.ModelInfo));

        /// <summary>
        /// Points the command at the stored movement with the same IslemId, IslemDetayId,
        /// IslemTipiId, StockId and Tip as an update, or at a new row as an insert.
        /// </summary>
        private static async Task<TSqlExec> addOrUpdatetsql(this TSqlExec exec, TSqlContext dbcontext)
        {
            var hareket = (BBSStockHareket)exec.ModelInfo;
            var kayit = await dbcontext.FirstAsync<BBSStockHareket>(new { hareket.IslemId, hareket.IslemDetayId, hareket.IslemTipiId, hareket.StockId, hareket.Tip });
            if (kayit == null)
                return insertTSql(hareket);
            hareket.Id = kayit.Id;
            return new TSqlExec { Command = hareket.TakeUpdateCommand(), Item = hareket };
        }

        /// <summary>
        /// A movement whose stock already stands in the list without a quantity fills that entry;
        /// any other is added to the list as an add-or-update.
        /// </summary>
        private static async Task addOrUpdateKar(this TSqlExec exec, List<TSqlExec> stokHareketleri, TSqlContext dbcontext)
        {
            var hareket = (BBSStockHareket)exec.ModelInfo;
            var bos = stokHareketleri.FirstOrDefault(x => ((BBSStockHareket)x.ModelInfo).StockId == hareket.StockId && ((BBSStockHareket)x.ModelInfo).Miktar == default);
            if (bos != null)
                await bos.hareketKontrolet(x => { x.Miktar = hareket.Miktar; x.StokSicilId = hareket.StokSicilId; });
            else
                stokHareketleri.Add(await exec.addOrUpdatetsql(dbcontext));
        }

        /// <summary>Applies a change to the stock movement that the command writes.</summary>
        private static Task hareketKontrolet(this TSqlExec exec, Action<BBSStockHareket> degisiklik)
        {
            degisiklik((BBSStockHareket)exec.ModelInfo);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The transfer's component stocks, each as a movement still without a quantity; the
        /// component's physical row or the type's service component fills it in.
        /// </summary>
        private static List<TSqlExec> stokBilesen(this TescilDevir devir)
        {
            return devir.BBSDevirBilesens.Select(x =>
            {
                var hareket = devir.bBSStockHareket(Tipler.bsStokBilesenDevir, default, x.StockId);
                hareket.IslemId = x.Id;
                return insertTSql(hareket);
            }).ToList();
        }

        /// <summary>
        /// A service component applies unless its stock is the transferred stock itself, which the
        /// transfer's own movement carries.
        /// </summary>
        private static bool stokFiltre(this TescilDevir devir, long stockId) => stockId != devir.StockId;

        /// <summary>A stock movement of the transfer to its new registry, dated by the registration.</summary>
        private static BBSStockHareket bBSStockHareket(this TescilDevir devir, Tipler tip, double miktar, long stockId)
        {
            return new BBSStockHareket()
            {
                IslemId = devir.Id,
                IslemDetayId = devir.Id,
                IslemTipiId = Convert.ToInt32(tip),
                StockId = stockId,
                Miktar = miktar,
                UyeSicilId = devir.YeniSicilID,
                Tip = "B",
                Tarih = devir.TescilTarihi,
                Hesap = false
            };
        }

        // The stock movement of a transfer row: IslemId is the row's Id and IslemDetayId the Id of
        // the entry the row belongs to.
        private static BBSStockHareket stokHareket(this BBSDevirFiziki satir, long id) =>
            devirStokHareket(satir.Id, id, satir.StockId, satir.SicilId, satir.Miktar, Tipler.bsStokFizikiDevir);

        private static BBSStockHareket stokHareket(this BBSDevirOdunclu satir, long id) =>
            devirStokHareket(satir.Id, id, satir.StockId, satir.SicilId, satir.Miktar, Tipler.bsStokOdunclukDevir);

        private static BBSStockHareket stokHareket(this BBSDevirIsciGercek satir, long id) =>
            devirStokHareket(satir.Id, id, satir.StockId, satir.SicilId, satir.Miktar, Tipler.bsStokIsciGercekDevir);

        private static BBSStockHareket stokHareket(this BBSDevirMeslekticarethane satir, long id, int stockTip)
        {
            var hareket = devirStokHareket(satir.Id, id, satir.StockId, satir.SicilId, satir.Miktar, Tipler.bsStokMeslektmuDevir);
            hareket.StockTipGrupId = stockTip;
            return hareket;
        }

        private static BBSStockHareket devirStokHareket(long satirId, long id, long stockId, long? sicilId, double miktar, Tipler tip)
        {
            return new BBSStockHareket()
            {
                IslemId = satirId,
                IslemDetayId = id,
                IslemTipiId = Convert.ToInt32(tip),
                StockId = stockId,
                StokSicilId = sicilId,
                Miktar = miktar,
                Tip = "B",
                Hesap = false
            };
        }

        /// <summary>
        /// The delete of the stored movement of the given type whose IslemId is the row's Id; with
        /// none stored the command addresses no row.
        /// </summary>
        private static async Task<TSqlExec> _deleteDevirHareket<T>(T tentity, long externalid, Tipler tip, TSqlContext dbcontext)
        {
            var hareket = await dbcontext.FirstAsync<BBSStockHareket>(new { IslemId = externalid, IslemTipiId = Convert.ToInt32(tip) });
            return (hareket ?? new BBSStockHareket()).deleteDevirStok();
        }

        /// <summary>The transfer's debit movement, charged to the given registry.</summary>
        private static BBSUyeHareket bBSUyeHareketGetirStopaj1(this TescilDevir tentity, Tipler tip, double tutar, DateTime? tarih, long? IslemDetayId, long? SicilAltId)
        {
            return new BBSUyeHareket()
            {
                IslemId = tentity.Id,
                IslemDetayId = IslemDetayId,
                IslemTipiId = Convert.ToInt32(tip),
                Tarih = tarih,
                UyeId = SicilAltId,
                IslemNo = tentity.Id.ToString(),
                Tip = "B",
                Tutar = tutar
            };
        }

        /// <summary>The outgoing side's withholding debit, dated by its transaction date.</summary>
        private static BBSUyeHareket bBSUyeHareketGetirStopaj2(this TescilDevirCikan tentity, Tipler tip, double stopaj, DateTime islemTarih, long IslemDetayId, long? SicilAltId) =>
            tentity.bBSUyeHareketGetirStopaj1(tip, stopaj, islemTarih, IslemDetayId, SicilAltId);

        #endregion devir

        /// <summary>
        /// Looks up the accrual's ledger entry of the type by IslemId and IslemTipiId. When one
        /// exists, its Id is carried over; otherwise Id stays unset.
        /// </summary>
        private static async Task<BBSUyeHareket> bBSUyeHareketKontrol(this UyeAidatTahakkuk tentity, Tipler tip, double tutar, TSqlContext dbcontext)
        {
            var kayitVarMi = await dbcontext.FirstAsync<BBSUyeHareket>(new { IslemId = tentity.Id, IslemTipiId = Convert.ToInt32(tip) });
            return new BBSUyeHareket()
            {
                Id = kayitVarMi == null ? 0 : kayitVarMi.Id,
                IslemId = tentity.Id,
                IslemTipiId = Convert.ToInt32(tip),
                Tarih = tentity.OdemeTarihi,
                UyeId = tentity.SicilId,
                IslemNo = tentity.TahakkukNo,
                Tip = "B",
                Tutar = tutar
            };
        }
    }
}
