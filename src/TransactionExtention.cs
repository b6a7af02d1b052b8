/*
 * Extension methods that turn TescilBeyanname records, their TescilBeyannameDetay rows,
 * UyeAidatTahakkuk records and TescilDevir records into lists of TSqlExec commands. Each entity
 * has an Olustur/Guncelle/Sil trio, and the list is returned to the caller. The TescilBeyanname
 * methods each emit one BBSUyeHareket command, built by the private helpers near the bottom. The
 * detay methods read BBSIslemBilesen, BBSStockle and BBSStockTanim rows through the TSqlContext to
 * decide which extra stock and account movements to add, and in what order. The devir methods walk
 * the TescilDevir child collections, adding or updating movements when DevirVarmi is ParamEvet and
 * deleting them otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telvenor.Data;
using Telvenor.Model.General;
using Alpha.Tescil.Model.Entities;
using Alpha.UyeYonetim.Model.ContextModel;

namespace Alpha.UyeYonetim.Context
{
    public static partial class TransactionExtention
    {
        #region Tescil 

        /// <summary>
        /// Returns a single insert command for the declaration's BBSUyeHareket, typed
        /// bsUyeTescilTip, with the Uyelik amount as Tutar. tokenInfo, dbcontext and
        /// StopajTarihParametre are accepted but not read here.
        /// </summary>
        public static async Task<List<TSqlExec>> TescilOlustur<Tentity>(this Tentity tentity, TokenInfo tokenInfo, TSqlContext dbcontext,
              bool StopajTarihParametre)
              where Tentity : TescilBeyanname
        {
            return new List<TSqlExec>
            {
                    await bBSUyeHareketGetir(tentity, Model.ContextModel.Tipler.bsUyeTescilTip, tentity.Uyelik).add()
            };
        }

        /// <summary>
        /// Goes through bBSUyeHareketKontrol rather than bBSUyeHareketGetir, so when a movement
        /// already exists for this Id and type, its Id is copied and the update command targets
        /// that row.
        /// </summary>
        public static async Task<List<TSqlExec>> TescilGuncelle<Tentity>(this Tentity tentity, TokenInfo tokenInfo, TSqlContext dbcontext,
            bool StopajTarihParametre)
            where Tentity : TescilBeyanname
        {
            return new List<TSqlExec>
            {
                await (await bBSUyeHareketKontrol(tentity, Model.ContextModel.Tipler.bsUyeTescilTip, tentity.Uyelik,dbcontext)).update()
            };
        }

        /// <summary>
        /// Builds the same movement shape as TescilOlustur, with no Id looked up, and returns its
        /// delete command as a one-item list.
        /// </summary>
        public static async Task<List<TSqlExec>> TescilSil<Tentity>(this Tentity tentity, TokenInfo tokenInfo, TSqlContext dbcontext)
            where Tentity : TescilBeyanname
        {
            return new List<TSqlExec>
            {
                    await bBSUyeHareketGetir(tentity, Model.ContextModel.Tipler.bsUyeTescilTip, tentity.Uyelik).delete()
            };
        }

        /// <summary>
        /// Builds the insert commands for one declaration detail. Only the newest built movement is
        /// inserted, then account movements come from the BBSStockle links of the first movement's
        /// stock, then continuation movements when a matching link carries MiktarHesap. The
        /// returned list keeps that order.
        /// </summary>
        public static async Task<List<TSqlExec>> StokHareketOlustur<Tentity>(this Tentity tentity, TescilBeyanname masterinfo, TokenInfo tokenInfo,
                  TSqlContext dbcontext, bool StopajTarihParametre)
                  where Tentity : TescilBeyannameDetay
        {
            // createlist starts with the movements that stokHareket derives from the detail. Its
            // first element decides the StockId used by every BBSStockle and BBSStockTanim lookup
            // below.
            var createlist = masterinfo.stokHareket(tentity);
            // _lisans is false when the detail's IslemTipiId has no TescilTipTanim. Otherwise it
            // is true only when that type's SwUyelikMi equals ParamHayir. It selects which
            // SwPasifKon value of component rows applies.
            var _lisans = await dbcontext.GetById<TescilTipTanim>(tentity.IslemTipiId) == null ? false : (await dbcontext.GetById<TescilTipTanim>(tentity.IslemTipiId)).SwUyelikMi == (int)General.ParamHayir;
            // Each component of the master's IslemTipiId whose SwPasifKon equals _lisans and whose
            // StockId passes stokFiltre adds a bsBilesenHizmetTip movement with the component's
            // Miktar.
            foreach (var item in (await dbcontext.GetAllAsQueryable<BBSIslemBilesen>(x => x.IslemTipiId == masterinfo.IslemTipiId && _lisans == x.SwPasifKon && masterinfo.stokFiltre(x.StockId))))
                createlist.Add(masterinfo.stokHareket(item.Miktar, tentity, Model.ContextModel.Tipler.bsBilesenHizmetTip, item.StockId));
            // An Atanmamis amount adds one more movement, dated AtanmamisFatTar, for SicilAltId,
            // with this detail's Id as IslemDetayId.
            if (masterinfo.Atanmamis.HasValue)
                createlist.Add(masterinfo.bBSUyeHareketGetirStopaj(Model.ContextModel.Tipler.bsAtanmamisHizmetTip, masterinfo.Atanmamis.Value, masterinfo.AtanmamisFatTar, tentity.Id, masterinfo.SicilAltId));
            var requestlist = new List<TSqlExec>();
            // Only the movement with the latest Tarih becomes an insert command. For example,
            // movements dated March and May yield just the May insert. The others serve only as
            // StockId sources below.
            requestlist.Add(await createlist.OrderByDescending(x => x.Tarih).FirstOrDefault().add());
            // stockle holds links where SicilAltId is the SicilIdAl side. stocklekar holds links
            // where it is the SicilId side. Both are limited to the first movement's StockId.
            var stockle = await dbcontext.GetAllAsQueryable<BBSStockle>(x => x.StockId == createlist.FirstOrDefault().StockId && x.SicilIdAl == masterinfo.SicilAltId);
            var stocklekar = await dbcontext.GetAllAsQueryable<BBSStockle>(x => x.StockId == createlist.FirstOrDefault().StockId && x.SicilId == masterinfo.SicilAltId);
            var requestlisthesap = new List<TSqlExec>();
            // A null MiktarHesap counts as 1, so links with null and 3 call hesapHareketEkle(1)
            // and hesapHareketEkle(3). Every link shares the first movement's StockId, so the
            // lookup finds that movement.
            if (createlist.Count() >= 1 && stockle.Count() > 0) foreach (var item in stockle.Select(x => new { StockId = x.StockId, MiktarHesap = x.MiktarHesap.HasValue ? x.MiktarHesap : 1 })) requestlisthesap.Add(await createlist.FirstOrDefault(x => x.StockId == item.StockId).hesapHareketEkle(item.MiktarHesap.Value));
            if (createlist.Count() >= 1 && stocklekar.Count() > 0) foreach (var item in stocklekar.Select(x => new { StockId = x.StockId, MiktarHesap = x.MiktarHesap.HasValue ? x.MiktarHesap : 1 })) requestlisthesap.Add(await createlist.FirstOrDefault(x => x.StockId == item.StockId).hesapHareketEkle(item.MiktarHesap.Value));
            requestlist.AddRange(requestlisthesap);
            // Fetches the one BBSStockle matched by SicilIdAl and StockId. Its MiktarHesap decides
            // whether continuation movements are built.
            var requestliststock = await dbcontext.GetByQueryable<BBSStockle>(new BBSStockle
            {
                SicilIdAl = masterinfo.SicilAltId,
                StockId = createlist.FirstOrDefault().StockId
            });
            // MiktarHesap is nullable, and a nullable without a value prints as an empty string,
            // so this block runs only when the fetched link exists and has MiktarHesap set.
            if (requestliststock != null && !String.IsNullOrEmpty(requestliststock.Value.MiktarHesap.ToString()))
            {
                var hesapveri = requestlisthesap.Select(x => (BBSStockHareket)x.ModelInfo);
                // miktar is the account movement from SicilAltId's stock to the member SicilId,
                // and miktar1 is the reverse direction. Each is the first match or null.
                var miktar = hesapveri.Where(x => x.StokSicilId == masterinfo.SicilAltId && x.UyeSicilId == masterinfo.SicilId && x.StockId == createlist.FirstOrDefault().StockId).FirstOrDefault();
                var miktar1 = hesapveri.Where(x => x.StokSicilId == masterinfo.SicilId && x.UyeSicilId == masterinfo.SicilAltId && x.StockId == createlist.FirstOrDefault().StockId).FirstOrDefault();
                // Pairs each continuation type with its amount from the master, DevamKonut first
                // and then DevamHizmet. That fixes the order of the commands added below.
                var devamet = new List<(Tipler tip, double miktar)>
                {
                        (Tipler.bsDevamKonutTip, masterinfo.DevamKonut),
                        (Tipler.bsDevamHizmetTip, masterinfo.DevamHizmet)
                };
                foreach (var item in devamet)
                {
                    // Zero or negative amounts are skipped. With DevamKonut 4 and DevamHizmet 0,
                    // only one devamStok command is added.
                    if (item.miktar > 0)
                    {
                        requestlist.Add
                        (
                            await miktar.devamStok(
                                    masterinfo.sicilTipTar,
                                    item.tip,
                                    item.miktar,
                                    requestliststock.Value.MiktarHesap
                                    ));
                    }
                }
                // The reverse-direction devamHesap commands are added only when the stock
                // definition's SaNtcId is 2. That same SaNtcId, which here is 2, is passed on to
                // devamHesap.
                if (((BBSStockTanim)(await dbcontext.GetById<BBSStockTanim>(createlist.FirstOrDefault().StockId))).SaNtcId == 2)
                {
                    foreach (var item in devamet)
                    {
                        if (item.miktar > 0)
                        {
                            requestlist.Add
                            (
                                await miktar1.devamHesap(
                                        masterinfo.sicilTipTar,
                                        item.tip,
                                        item.miktar,
                                        ((BBSStockTanim)(await dbcontext.GetById<BBSStockTanim>(createlist.FirstOrDefault().StockId))).SaNtcId
                            ));
                        }
                    }
                }
            }
            // Commands come back in build order: main insert, account movements, devamStok
            // entries, then devamHesap entries.
            return requestlist;
        }

        /// <summary>
        /// Mirrors StokHareketOlustur, but issues an update for the newest movement. Its movement
        /// list is rebuilt from the component rows instead of appended to.
        /// </summary>
        public static async Task<List<TSqlExec>> StokHareketGuncelle<Tentity>(this Tentity tentity, TescilBeyanname masterinfo, TokenInfo tokenInfo,
            TSqlContext dbcontext, bool StopajTarihParametre)
            where Tentity : TescilBeyannameDetay
        {
            // Movements derived from the detail. Below, they are reused by StockId so updates can
            // keep what stokHareket produced for stocks that still have a component.
            var stokHareket = masterinfo.stokHareket(tentity);
            var _lisans = await dbcontext.GetById<TescilTipTanim>(tentity.IslemTipiId) == null ? false : (await dbcontext.GetById<TescilTipTanim>(tentity.IslemTipiId)).SwUyelikMi == (int)General.ParamHayir;
            var detaymiktar = (await dbcontext.GetAllAsQueryable<BBSIslemBilesen>(x => x.IslemTipiId == masterinfo.IslemTipiId && _lisans == x.SwPasifKon && masterinfo.stokFiltre(x.StockId)));
            // One movement per component row: the existing movement with the same StockId when
            // there is one, otherwise a new bsBilesenHizmetTip movement. Derived movements whose
            // stock has no component row are left out of detay.
            var detay = detaymiktar.Select(stock => stokHareket.FirstOrDefault(x => stock.StockId == x.StockId) == null
                                          ? masterinfo.stokHareket(stock.Miktar, tentity, Model.ContextModel.Tipler.bsBilesenHizmetTip, stock.StockId)
                                          : stokHareket.FirstOrDefault(x => stock.StockId == x.StockId)).ToList();

            // The Atanmamis movement goes into both lists, so it takes part in the newest-Tarih
            // choice and in the StockId lookups.
            if (masterinfo.Atanmamis.HasValue)
            {
                var _stock = masterinfo.bBSUyeHareketGetirStopaj(Model.ContextModel.Tipler.bsAtanmamisHizmetTip, masterinfo.Atanmamis.Value, masterinfo.AtanmamisFatTar, tentity.Id, masterinfo.SicilAltId);
                stokHareket.Add(_stock);
                detay.Add(_stock);
            }
            List<TSqlExec> requestlist = new List<TSqlExec>();
            // Only the movement with the latest Tarih in detay gets an update command.
            requestlist.Add(await detay.OrderByDescending(x => x.Tarih).FirstOrDefault().update());
            var stockle = await dbcontext.GetAllAsQueryable<BBSStockle>(x => x.StockId == detay.FirstOrDefault().StockId && x.SicilIdAl == masterinfo.SicilAltId);
            var stocklekar = await dbcontext.GetAllAsQueryable<BBSStockle>(x => x.StockId == detay.FirstOrDefault().StockId && x.SicilId == masterinfo.SicilAltId);
            var requestlisthesap = new List<TSqlExec>();
            // Same link handling as the create path, with null MiktarHesap counted as 1, but the
            // movements come from detay.
            if (detay.Count() >= 1 && stockle.Count() > 0) foreach (var item in stockle.Select(x => new { StockId = x.StockId, MiktarHesap = x.MiktarHesap.HasValue ? x.MiktarHesap : 1 })) requestlisthesap.Add(await detay.FirstOrDefault(x => x.StockId == item.StockId).hesapHareketEkle(item.MiktarHesap.Value));
            if (detay.Count() >= 1 && stocklekar.Count() > 0) foreach (var item in stocklekar.Select(x => new { StockId = x.StockId, MiktarHesap = x.MiktarHesap.HasValue ? x.MiktarHesap : 1 })) requestlisthesap.Add(await detay.FirstOrDefault(x => x.StockId == item.StockId).hesapHareketEkle(item.MiktarHesap.Value));
            requestlist.AddRange(requestlisthesap);

            var requestliststock = await dbcontext.GetByQueryable<BBSStockle>(new BBSStockle
            {
                SicilIdAl = masterinfo.SicilAltId,
                StockId = detay.FirstOrDefault().StockId
            });
            // Continuation movements are built exactly as in StokHareketOlustur, with the lookups
            // keyed on detay's first StockId.
            if (requestliststock != null && !String.IsNullOrEmpty(requestliststock.Value.MiktarHesap.ToString()))
            {
                var hesapveri = requestlisthesap.Select(x => (BBSStockHareket)x.ModelInfo);
                var miktar = hesapveri.Where(x => x.StokSicilId == masterinfo.SicilAltId && x.UyeSicilId == masterinfo.SicilId && x.StockId == detay.FirstOrDefault().StockId).FirstOrDefault();
                var miktar1 = hesapveri.Where(x => x.StokSicilId == masterinfo.SicilId && x.UyeSicilId == masterinfo.SicilAltId && x.StockId == detay.FirstOrDefault().StockId).FirstOrDefault();

                var devamet = new List<(Tipler tip, double miktar)>
                    {
                        (Tipler.bsDevamKonutTip, masterinfo.DevamKonut),
                        (Tipler.bsDevamHizmetTip, masterinfo.DevamHizmet)
                    };
                foreach (var item in devamet)
                {
                    if (item.miktar > 0)
                    {
                        requestlist.Add
                        (
                            await miktar.devamStok(
                                    masterinfo.sicilTipTar,
                                    item.tip,
                                    item.miktar,
                                    requestliststock.Value.MiktarHesap
                                    ));
                    }
                }
                // Reverse-direction continuation commands again depend on the stock definition's
                // SaNtcId being 2.
                if (((BBSStockTanim)(await dbcontext.GetById<BBSStockTanim>(detay.FirstOrDefault().StockId))).SaNtcId == 2)
                {
                    foreach (var item in devamet)
                    {
                        if (item.miktar > 0)
                        {
                            requestlist.Add
                            (
                                await miktar1.devamHesap(
                                        masterinfo.sicilTipTar,
                                        item.tip,
                                        item.miktar,
                                      ((BBSStockTanim)(await dbcontext.GetById<BBSStockTanim>(detay.FirstOrDefault().StockId))).SaNtcId
                            ));
                        }
                    }
                }
            }
            // Update, account and continuation commands, in the same order as the create path.
            return requestlist;
        }

        /// <summary>
        /// Same steps as StokHareketGuncelle, except that the newest movement gets a delete
        /// command. The account and continuation commands are built with the same helpers.
        /// </summary>
        public static async Task<List<TSqlExec>> StokHareketSil<Tentity>(this Tentity tentity, TescilBeyanname masterinfo, TokenInfo tokenInfo,
            TSqlContext dbcontext)
            where Tentity : TescilBeyannameDetay
        {
            var stokHareketler = masterinfo.stokHareket(tentity);
            var _lisans = await dbcontext.GetById<TescilTipTanim>(tentity.IslemTipiId) == null ? false : (await dbcontext.GetById<TescilTipTanim>(tentity.IslemTipiId)).SwUyelikMi == (int)General.ParamHayir;
            var detaymiktar = (await dbcontext.GetAllAsQueryable<BBSIslemBilesen>(x => x.IslemTipiId == masterinfo.IslemTipiId && _lisans == x.SwPasifKon && masterinfo.stokFiltre(x.StockId)));
            // Reuses derived movements by StockId, or creates component movements, so the delete
            // command and lookups see the same set as the update path.
            var detay = detaymiktar.Select(stock => stokHareketler.FirstOrDefault(x => stock.StockId == x.StockId) == null
                                          ? masterinfo.stokHareket(stock.Miktar, tentity, Model.ContextModel.Tipler.bsBilesenHizmetTip, stock.StockId)
                                          : stokHareketler.FirstOrDefault(x => stock.StockId == x.StockId)).ToList();

            // Adds the Atanmamis movement when present, as the other two detay methods do.
            if (masterinfo.Atanmamis.HasValue)
            {
                var _stock = masterinfo.bBSUyeHareketGetirStopaj(Model.ContextModel.Tipler.bsAtanmamisHizmetTip, masterinfo.Atanmamis.Value, masterinfo.AtanmamisFatTar, tentity.Id, masterinfo.SicilAltId);
                stokHareketler.Add(_stock);
                detay.Add(_stock);
            }

            var requestlist = new List<TSqlExec>();
            // Only the latest-dated movement in detay is turned into a delete command.
            requestlist.Add(await detay.OrderByDescending(x => x.Tarih).FirstOrDefault().delete());
            var stockle = await dbcontext.GetAllAsQueryable<BBSStockle>(x => x.StockId == detay.FirstOrDefault().StockId && x.SicilIdAl == masterinfo.SicilAltId);
            var stocklekar = await dbcontext.GetAllAsQueryable<BBSStockle>(x => x.StockId == detay.FirstOrDefault().StockId && x.SicilId == masterinfo.SicilAltId);
            var requestlisthesap = new List<TSqlExec>();
            // Account movements from stockle and stocklekar, with null MiktarHesap counted as 1,
            // are still built through hesapHareketEkle.
            if (detay.Count() >= 1 && stockle.Count() > 0) foreach (var item in stockle.Select(x => new { StockId = x.StockId, MiktarHesap = x.MiktarHesap.HasValue ? x.MiktarHesap : 1 })) requestlisthesap.Add(await detay.FirstOrDefault(x => x.StockId == item.StockId).hesapHareketEkle(item.MiktarHesap.Value));
            if (detay.Count() >= 1 && stocklekar.Count() > 0) foreach (var item in stocklekar.Select(x => new { StockId = x.StockId, MiktarHesap = x.MiktarHesap.HasValue ? x.MiktarHesap : 1 })) requestlisthesap.Add(await detay.FirstOrDefault(x => x.StockId == item.StockId).hesapHareketEkle(item.MiktarHesap.Value));
            requestlist.AddRange(requestlisthesap);
            var requestliststock = await dbcontext.GetByQueryable<BBSStockle>(new BBSStockle
            {
                SicilIdAl = masterinfo.SicilAltId,
                StockId = detay.FirstOrDefault().StockId
            });
            // Runs only when the SicilIdAl/StockId link exists and its MiktarHesap has a value.
            if (requestliststock != null && !String.IsNullOrEmpty(requestliststock.Value.MiktarHesap.ToString()))
            {
                var hesapveri = requestlisthesap.Select(x => (BBSStockHareket)x.ModelInfo);
                var miktar = hesapveri.Where(x => x.StokSicilId == masterinfo.SicilAltId && x.UyeSicilId == masterinfo.SicilId && x.StockId == detay.FirstOrDefault().StockId).FirstOrDefault();
                var miktar1 = hesapveri.Where(x => x.StokSicilId == masterinfo.SicilId && x.UyeSicilId == masterinfo.SicilAltId && x.StockId == detay.FirstOrDefault().StockId).FirstOrDefault();

                var devamet = new List<(Tipler tip, double miktar)>
                    {
                        (Tipler.bsDevamKonutTip, masterinfo.DevamKonut),
                        (Tipler.bsDevamHizmetTip, masterinfo.DevamHizmet)
                    };
                foreach (var item in devamet)
                {
                    if (item.miktar > 0)
                    {
                        requestlist.Add
                        (
                            await miktar.devamStok(
                                    masterinfo.sicilTipTar,
                                    item.tip,
                                    item.miktar,
                                    requestliststock.Value.MiktarHesap
                                    ));
                    }
                }
                // SaNtcId equal to 2 gates the reverse-direction devamHesap commands, as in the
                // other two methods.
                if (((BBSStockTanim)(await dbcontext.GetById<BBSStockTanim>(detay.FirstOrDefault().StockId))).SaNtcId == 2)
                {
                    foreach (var item in devamet)
                    {
                        if (item.miktar > 0)
                        {
                            requestlist.Add
                            (
                                  await miktar1.devamHesap(
                                          masterinfo.sicilTipTar,
                                          item.tip,
                                          item.miktar,
                                          ((BBSStockTanim)(await dbcontext.GetById<BBSStockTanim>(detay.FirstOrDefault().StockId))).SaNtcId
                              ));
                        }
                    }
                }
            }
            return requestlist;
        }

        #endregion Tescil 

        #region UyeAidat

        /// <summary>
        /// Returns whatever insert commands the context builds for the dues record. No extra
        /// movements are derived.
        /// </summary>
        public static async Task<List<TSqlExec>> UyeAidatOlustur<Tentity>(this Tentity tentity, TokenInfo tokenInfo, TSqlContext dbcontext)
            where Tentity : UyeAidat.Model.Entities.UyeAidatTahakkuk
        {
            return await dbcontext.GetInsertCommand(tentity, tokenInfo);
        }

        /// <summary>
        /// Delegates to the context's update command builder for the dues record.
        /// </summary>
        public static async Task<List<TSqlExec>> UyeAidatGuncelle<Tentity>(this Tentity tentity, TokenInfo tokenInfo, TSqlContext dbcontext)
            where Tentity : UyeAidat.Model.Entities.UyeAidatTahakkuk
        {
            return await dbcontext.GetUpdateCommand(tentity, tokenInfo);
        }

        /// <summary>
        /// Delegates to the context's delete command builder for the dues record.
        /// </summary>
        public static async Task<List<TSqlExec>> UyeAidatSil<Tentity>(this Tentity tentity, TokenInfo tokenInfo, TSqlContext dbcontext)
            where Tentity : UyeAidat.Model.Entities.UyeAidatTahakkuk
        {
            return await dbcontext.GetDeleteCommand(tentity, tokenInfo);
        }

        #endregion

        /// <summary>
        /// Builds an unsaved member movement from the declaration: type from tip, dated
        /// TescilTarihi, for SicilId, numbered with TescilNo, Tip "B", no counter transaction, and
        /// the given amount. Id is left unset.
        /// </summary>
        private static Model.ContextModel.BBSUyeHareket bBSUyeHareketGetir(this TescilBeyanname tentity, Model.ContextModel.Tipler tip, double tutar)
        {
            return new Model.ContextModel.BBSUyeHareket()
            {
                IslemId = tentity.Id,
                IslemTipiId = Convert.ToInt32(tip),
                Tarih = tentity.TescilTarihi,
                UyeId = tentity.SicilId,
                IslemNo = tentity.TescilNo.ToString(),
                Tip = "B",
                KarsiIslemId = null,
                KarsiIslemTipiId = null,
                Tutar = tutar
            };
        }
        /// <summary>
        /// Variant for detail-level movements: the date comes from FatTar, the member from
        /// SicilAltId, and IslemDetayId ties it to the detail row. The declaration still supplies
        /// IslemId and TescilNo.
        /// </summary>
        private static Model.ContextModel.BBSUyeHareket bBSUyeHareketGetirStopaj(this TescilBeyanname tentity, Model.ContextModel.Tipler tip, double tutar, DateTime? FatTar, long IslemDetayId, long? SicilAltId)
        {
            return new Model.ContextModel.BBSUyeHareket()
            {
                IslemId = tentity.Id,
                IslemDetayId = IslemDetayId,
                IslemTipiId = Convert.ToInt32(tip),
                Tarih = FatTar,
                UyeId = SicilAltId,
                IslemNo = tentity.TescilNo.ToString(),
                Tip = "B",
                KarsiIslemId = null,
                KarsiIslemTipiId = null,
                Tutar = tutar
            };
        }

        /// <summary>
        /// Builds the same movement as bBSUyeHareketGetir, but first looks for a stored movement.
        /// When one is found, its Id is carried so an update command addresses that row.
        /// </summary>
        private static async Task<Model.ContextModel.BBSUyeHareket> bBSUyeHareketKontrol(this TescilBeyanname tentity, Model.ContextModel.Tipler tip, double tutar,
            TSqlContext dbcontext)
        {
            // The lookup key is the pair IslemId and IslemTipiId, so at most one stored movement
            // per declaration and type is expected to be picked up.
            var kayitVarMi = await dbcontext.FirstAsync<Model.ContextModel.BBSUyeHareket>(new { IslemId = tentity.Id, IslemTipiId = Convert.ToInt32(tip) });

            // The two returned objects differ only in Id: it is set when a row was found and left
            // at its default otherwise.
            if (kayitVarMi != null)
                return new Model.ContextModel.BBSUyeHareket()
                {
                    Id = kayitVarMi.Id,
                    IslemId = tentity.Id,
                    IslemTipiId = Convert.ToInt32(tip),
                    Tarih = tentity.TescilTarihi,
                    UyeId = tentity.SicilId,
                    IslemNo = tentity.TescilNo.ToString(),
                    Tip = "B",
                    KarsiIslemId = null,
                    KarsiIslemTipiId = null,
                    Tutar = tutar
                };
            return new Model.ContextModel.BBSUyeHareket()
            {
                IslemId = tentity.Id,
                IslemTipiId = Convert.ToInt32(tip),
                Tarih = tentity.TescilTarihi,
                UyeId = tentity.SicilId,
                IslemNo = tentity.TescilNo.ToString(),
                Tip = "B",
                KarsiIslemId = null,
                KarsiIslemTipiId = null,
                Tutar = tutar
            };
        }

        #region devir 

        /// <summary>
        /// Builds insert commands for every devir movement when the record says a devir exists.
        /// Otherwise it returns an empty list.
        /// </summary>
        public static async Task<List<TSqlExec>> TescilDevirStokHareketOlustur<Tentity>(this Tentity tentity, TokenInfo tokenInfo, TSqlContext dbcontext)
              where Tentity : TescilDevir
        {
            var stokHareketleri = new List<TSqlExec>();
            // Only DevirVarmi equal to ParamEvet produces commands. Any other value leaves
            // stokHareketleri empty.
            if (tentity.BBSTescilDurumlari.DevirVarmi == (int)General.ParamEvet)
            {
                // Each stock component command from stokBilesen is added and awaited synchronously
                // through Result, keeping stokBilesen's order in the list.
                tentity.stokBilesen()
                        .ForEach(x => stokHareketleri.Add(x.add().Result));

                // For each devir component, the matching BBSDevirFiziki detail by
                // BBSDevirBilesenId builds the movement, which goes to addOrUpdateKar together
                // with the shared list and context. The same pattern follows for the Odunclu and
                // IsciGercek collections.
                foreach (var item in tentity.BBSDevirBilesens)
                    await tentity.BBSDevirFiziki.ToList().FirstOrDefault(x => x.BBSDevirBilesenId == item.Id).stokHareket(item.Id).addtsql().Result
                        .addOrUpdateKar(stokHareketleri, dbcontext);

                foreach (var item in tentity.BBSDevirOdunclus)
                    await tentity.BBSDevirOdunclu.ToList().FirstOrDefault(x => x.BBSDevirOdunclukId == item.Id).stokHareket(item.Id).addtsql().Result
                        .addOrUpdateKar(stokHareketleri, dbcontext);

                foreach (var item in tentity.BBSDevirIsciGerceks)
                    await tentity.BBSDevirIsciGercek.ToList().FirstOrDefault(x => x.BBSDevirIsciGercekId == item.Id).stokHareket(item.Id).addtsql().Result
                        .addOrUpdateKar(stokHareketleri, dbcontext);

                // Employer rows have no detail object, so the movement is built inline: from the
                // row's SicilId to the new YeniSicilID, typed bsStokDevirTip, Hesap false, dated
                // TescilTarihi.
                foreach (var item in tentity.BBSDevirIsverenLers)
                    await new BBSStockHareket() { StockId = item.StockId, StokSicilId = item.SicilId, UyeSicilId = tentity.YeniSicilID, IslemId = item.Id, Miktar = item.Miktar, Tip = "B", IslemTipiId = (int)Model.ContextModel.Tipler.bsStokDevirTip, Hesap = false, Tarih = tentity.TescilTarihi }
                            .addtsql().Result
                        .addOrUpdateKar(stokHareketleri, dbcontext);

                // Meslek ticarethane movements also pass StockTip.tmu to stokHareket.
                foreach (var item in tentity.BBSDevirMeslekTicarethanes)
                    await tentity.BBSDevirMeslekTicarethane.ToList().FirstOrDefault(x => x.BBSDevirMeslekticarethaneId == item.Id).stokHareket(item.Id, (int)Model.ContextModel.StockTip.tmu).addtsql().Result
                        .addOrUpdateKar(stokHareketleri, dbcontext);

                // The membership type, tescil type and owner record are loaded to build the
                // query-by-example that sets _lisans.
                var _uyelikturu = await dbcontext.GetById<BBSUyelikTurTanim>(new object[] { tentity.YeniUyelikTurId });
                var _tescilturu = await dbcontext.GetById<TescilTipTanim>(new object[] { tentity.TescilId });
                // _malikKisi is true when the owner's sicil type is GercekKisi. It chooses between
                // the DevirFizVarmi and DevirTuzVarmi filters below.
                var _malikKisi = (await dbcontext.GetById<BBSSicil>(new object[] { tentity.MalikId })).SaSicilTipId == (int)General.StokSicilTur.GercekKisi;
                // _lisans is true when a component row matches all these fields. A real-person
                // owner sets DevirFizVarmi to ParamEvet and DevirTuzVarmi to null, and other
                // owners get the reverse. A missing membership type counts as
                // swaidatistanaziclenecek true.
                var _lisans = await
                     dbcontext.GetByQueryable<BBSIslemBilesen>(new { IslemTipiId = tentity.IslemTipiId, SwPasifKon = _tescilturu.SwUyelikMi, DevirFizVarmi = _malikKisi ? General.ParamEvet : (int?)null, DevirTuzVarmi = !_malikKisi ? General.ParamEvet : (int?)null, swaidatistanaziclenecek = _uyelikturu == null ? true : _uyelikturu.swaidatistanaziclenecek == (int)General.ParamEvet ? true : false }) != null ? true : false;

                // Components with SwPasifKon false are always taken. Those with SwPasifKon true
                // are taken only when _lisans is true. All must be for the devir's IslemTipiId and
                // pass stokFiltre.
                foreach (var item in (await dbcontext.GetAllAsQueryable<BBSIslemBilesen>(x => x.IslemTipiId == tentity.IslemTipiId && (_lisans && x.SwPasifKon || x.SwPasifKon == false) && tentity.stokFiltre(x.StockId))))
                {
                    // A movement already listed for the same stock with a default Miktar gets the
                    // component's Miktar through hareketKontrolet. For example, stock 7 with
                    // Miktar 0 becomes 5 when the component says 5. Otherwise a new
                    // bsBilesenHizmetTip movement is added.
                    var _stok = stokHareketleri.FirstOrDefault(x => ((BBSStockHareket)x.ModelInfo).StockId == item.StockId && ((BBSStockHareket)x.ModelInfo).Miktar == default);
                    if (_stok == null)
                        stokHareketleri.Add(await tentity.bBSStockHareket(Model.ContextModel.Tipler.bsBilesenHizmetTip, item.Miktar, item.StockId).addtsql());
                    else
                        await _stok.hareketKontrolet(x => { x.Miktar = item.Miktar; x.StockId = item.StockId; });
                }
            }
            // Returns the completed list wrapped in a task.
            return await Task.Run(() => stokHareketleri);
        }

        /// <summary>
        /// Under ParamEvet, builds add-or-update commands for every devir movement. Under
        /// ParamHayir, builds deletes for all of them plus the stored component service movements.
        /// Other DevirVarmi values give an empty list.
        /// </summary>
        public static async Task<List<TSqlExec>> TescilDevirStokHareketGuncelle<Tentity>(this Tentity tentity, TokenInfo tokenInfo, TSqlContext dbcontext)
            where Tentity : TescilDevir
        {
            var stokHareketleri = new List<TSqlExec>();
            // The branch chosen here decides whether movements are kept in sync with the record or
            // removed.
            switch (tentity.BBSTescilDurumlari.DevirVarmi)
            {
                case (int)General.ParamEvet:
                    // Stock component movements are marked Hesap false and added, or updated where
                    // stored, as they come from stokBilesen.
                    tentity.stokBilesen().ForEach(x =>
                    {
                        ((BBSStockHareket)x.ModelInfo).Hesap = false;
                        stokHareketleri.Add(x.addOrUpdatetsql(dbcontext).Result);
                    });

                    // Each movement's addOrUpdatetsql command is passed through addOrUpdatetsql a
                    // second time before it is stored. Detail objects are found the same way as in
                    // the create method.
                    foreach (var item in tentity.BBSDevirBilesens)
                        stokHareketleri.Add(await (await tentity.BBSDevirFiziki.ToList().FirstOrDefault(x => x.BBSDevirBilesenId == item.Id).stokHareket(item.Id).addOrUpdatetsql(dbcontext)).addOrUpdatetsql(dbcontext));

                    foreach (var item in tentity.BBSDevirOdunclus)
                        stokHareketleri.Add(await (await tentity.BBSDevirOdunclu.ToList().FirstOrDefault(x => x.BBSDevirOdunclukId == item.Id).stokHareket(item.Id).addOrUpdatetsql(dbcontext)).addOrUpdatetsql(dbcontext));

                    foreach (var item in tentity.BBSDevirIsciGerceks)
                        stokHareketleri.Add(await (await tentity.BBSDevirIsciGercek.ToList().FirstOrDefault(x => x.BBSDevirIsciGercekId == item.Id).stokHareket(item.Id).addOrUpdatetsql(dbcontext)).addOrUpdatetsql(dbcontext));

                    // Employer movements are built inline with the same fields as in
                    // TescilDevirStokHareketOlustur.
                    foreach (var item in tentity.BBSDevirIsverenLers)
                        stokHareketleri.Add(await (await new BBSStockHareket() { StockId = item.StockId, StokSicilId = item.SicilId, UyeSicilId = tentity.YeniSicilID, IslemId = item.Id, Miktar = item.Miktar, Tip = "B", IslemTipiId = (int)Model.ContextModel.Tipler.bsStokDevirTip, Hesap = false, Tarih = tentity.TescilTarihi }.addOrUpdatetsql(dbcontext)).addOrUpdatetsql(dbcontext));

                    foreach (var item in tentity.BBSDevirMeslekTicarethanes)
                        stokHareketleri.Add(await (await tentity.BBSDevirMeslekTicarethane.ToList().FirstOrDefault(x => x.BBSDevirMeslekticarethaneId == item.Id).stokHareket(item.Id, (int)Model.ContextModel.StockTip.tmu).addOrUpdatetsql(dbcontext)).addOrUpdatetsql(dbcontext));

                    // Loads the same three records as the create path to work out _lisans for the
                    // component filter.
                    var _uyelikturu = await dbcontext.GetById<BBSUyelikTurTanim>(tentity.YeniUyelikTurId);
                    var _tescilturu = await dbcontext.GetById<TescilTipTanim>(tentity.TescilId);
                    var _malikKisi = (await dbcontext.GetById<BBSSicil>(tentity.MalikId)).SaSicilTipId == (int)General.StokSicilTur.GercekKisi;
                    var _lisans = await
                        dbcontext.GetByQueryable<BBSIslemBilesen>(new { IslemTipiId = tentity.IslemTipiId, SwPasifKon = _tescilturu.SwUyelikMi, DevirFizVarmi = _malikKisi ? General.ParamEvet : (int?)null, DevirTuzVarmi = !_malikKisi ? General.ParamEvet : (int?)null, swaidatistanaziclenecek = _uyelikturu == null ? true : _uyelikturu.swaidatistanaziclenecek == (int)General.ParamEvet ? true : false }) != null ? true : false;

                    // Component selection and the default-Miktar match work as in the create path.
                    // New movements get add-or-update commands instead of inserts.
                    foreach (var item in (await dbcontext.GetAllAsQueryable<BBSIslemBilesen>(x => x.IslemTipiId == tentity.IslemTipiId && (_lisans && x.SwPasifKon || x.SwPasifKon == false) && tentity.stokFiltre(x.StockId))))
                    {
                        var _stok = stokHareketleri.FirstOrDefault(x => ((BBSStockHareket)x.ModelInfo).StockId == item.StockId && ((BBSStockHareket)x.ModelInfo).Miktar == default);
                        if (_stok == null)
                            stokHareketleri.Add(await (await tentity.bBSStockHareket(Model.ContextModel.Tipler.bsBilesenHizmetTip, item.Miktar, item.StockId).addOrUpdatetsql(dbcontext)).addOrUpdatetsql(dbcontext));
                        else
                            await _stok.hareketKontrolet(x => { x.Miktar = item.Miktar; x.StockId = item.StockId; });
                    }
                    break;
                // When no devir is recorded, each movement tied to the devir's child rows gets a
                // delete command, with the tip given per collection.
                case (int)General.ParamHayir:
                    {
                        // Each collection is paired with its own movement type, so
                        // _deleteDevirHareket can match rows by the child Id and that type.
                        foreach (var item in tentity.BBSDevirBilesens)
                            stokHareketleri.Add(await _deleteDevirHareket(tentity: (BBSDevirBilesen)item, externalid: item.Id, tip: Model.ContextModel.Tipler.bsStokBilesenDevir, dbcontext: dbcontext));

                        foreach (var item in tentity.BBSDevirFiziki)
                            stokHareketleri.Add(await _deleteDevirHareket(tentity: (BBSDevirFiziki)item, externalid: item.Id, tip: Model.ContextModel.Tipler.bsStokFizikiDevir, dbcontext: dbcontext));

                        foreach (var item in tentity.BBSDevirOdunclu)
                            stokHareketleri.Add(await _deleteDevirHareket(tentity: (BBSDevirOdunclu)item, externalid: item.Id, tip: Model.ContextModel.Tipler.bsStokOdunclukDevir, dbcontext: dbcontext));

                        foreach (var item in tentity.BBSDevirIsciGercek)
                            stokHareketleri.Add(await _deleteDevirHareket(tentity: (BBSDevirIsciGercek)item, externalid: item.Id, tip: Model.ContextModel.Tipler.bsStokIsciGercekDevir, dbcontext: dbcontext));

                        foreach (var item in tentity.BBSDevirIsverenLers)
                            stokHareketleri.Add(await _deleteDevirHareket(tentity: (BBSDevirIsverenLer)item, externalid: item.Id, tip: Model.ContextModel.Tipler.bsStokDevirTip, dbcontext: dbcontext));

                        foreach (var item in tentity.BBSDevirMeslekTicarethane)
                            stokHareketleri.Add(await _deleteDevirHareket(tentity: (BBSDevirMeslekticarethane)item, externalid: item.Id, tip: Model.ContextModel.Tipler.bsStokMeslektmuDevir, dbcontext: dbcontext));

                        // Also removes component service movements stored against this devir Id:
                        // IslemTipiId bsBilesenHizmetTip, Tip "B".
                        var stok = await dbcontext.GetAllAsQueryable<BBSStockHareket>(new { IslemDetayId = tentity.Id, IslemTipiId = (int)Model.ContextModel.Tipler.bsBilesenHizmetTip, Tip = "B" });
                        foreach (var item in stok)
                            stokHareketleri.Add(item.deleteDevirStok());
                    }
                    break;
            }
            return await Task.Run(() => stokHareketleri);
        }

        /// <summary>
        /// Deletes every movement linked to the devir regardless of DevirVarmi, using the same
        /// per-collection types as the ParamHayir branch of the update method.
        /// </summary>
        public static async Task<List<TSqlExec>> TescildevirStokHareketSil<Tentity>(this Tentity tentity, TokenInfo tokenInfo, TSqlContext dbcontext)
            where Tentity : TescilDevir
        {
            var stokHareketleri = new List<TSqlExec>();

            foreach (var item in tentity.BBSDevirBilesens)
                stokHareketleri.Add((await _deleteDevirHareket(item, item.Id, Model.ContextModel.Tipler.bsStokBilesenDevir, dbcontext)));

            foreach (var item in tentity.BBSDevirFiziki)
                stokHareketleri.Add((await _deleteDevirHareket(item, item.Id, Model.ContextModel.Tipler.bsStokFizikiDevir, dbcontext)));

            foreach (var item in tentity.BBSDevirOdunclu)
                stokHareketleri.Add((await _deleteDevirHareket(item, item.Id, Model.ContextModel.Tipler.bsStokOdunclukDevir, dbcontext)));

            foreach (var item in tentity.BBSDevirIsciGercek)
                stokHareketleri.Add((await _deleteDevirHareket(item, item.Id, Model.ContextModel.Tipler.bsStokIsciGercekDevir, dbcontext)));

            foreach (var item in tentity.BBSDevirIsverenLers)
                stokHareketleri.Add((await _deleteDevirHareket(item, item.Id, Model.ContextModel.Tipler.bsStokDevirTip, dbcontext)));

            foreach (var item in tentity.BBSDevirMeslekTicarethane)
                stokHareketleri.Add((await _deleteDevirHareket(item, item.Id, Model.ContextModel.Tipler.bsStokMeslektmuDevir, dbcontext)));

            // Stored component service movements with this devir's Id as IslemDetayId are loaded
            // and each gets a delete command.
            var stok = await dbcontext.GetAllAsQueryable<BBSStockHareket>(new { IslemDetayId = tentity.Id, IslemTipiId = (int)Model.ContextModel.Tipler.bsBilesenHizmetTip, Tip = "B" });
            foreach (var item in stok)
                stokHareketleri.Add(item.deleteDevirStok());

            // Returns the deletes in the order the collections were walked, with component service
            // movements last.
            return await Task.Run(() => stokHareketleri);
        }

        #endregion devir
    }
}
