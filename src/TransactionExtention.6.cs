/*
 * Builds ordered lists of SQL commands (TSqlExec) for saving and removing declaration, transfer
 * and dues-accrual records together with the member and stock movement rows tied to them. Each
 * method collects commands into a list rather than executing them, so the dependent rows can be
 * written or removed as one batch with the main record. Insert puts the master insert first and
 * links later rows to its generated key through the RMasterId output parameter. The delete methods
 * first read stored movement rows through dbcontext and only queue deletes for rows that are
 * actually found.
 */
using Telvenor.Data;
using Alpha.UyeAidat.Model.Entities;
using Alpha.Tescil.Model.Entities;
using Alpha.UyeYonetim.Model.ContextModel;
using Telvenor.Model.General;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Alpha.UyeYonetim.Context
{
    public static partial class TransactionExtention
    {
        /// <summary>
        /// Returns the master insert followed by one movement insert per non-zero total, then the
        /// stock movement commands for each detail line, in that order.
        /// </summary>
        public async static Task<List<TSqlExec>> Insert<Tentity>(this Tentity tentity, TokenInfo tokenInfo,
            TSqlContext dbcontext,
            bool StopajTarihParametre=false) where Tentity : TescilBeyanname
        {
            var execs = new List<TSqlExec>();
            tentity.SetTokenForInsert(tokenInfo);
            // The master insert declares RMasterId as an output parameter. The movement commands
            // below textually replace @IslemId with @RMasterId, so their IslemId takes the key
            // generated by this insert instead of a value of their own.
            execs.Add(new TSqlExec() { Command = DatabaseCommandHelper.TakeInsertCommand(tentity), Item = (IModelCoreBase)tentity, SqlOut = new TSqlOutParams { OutParamName = "RMasterId" } });

            // A zero total produces no movement row. For example, with TopTescil 0 and TopGecikme
            // 150, only the TESCIL_GECIKME movement is queued for these two totals. Negative
            // totals are not zero, so they do produce a row.
            if (tentity.TopTescil != 0)
            {
                var hareket = bBSUyeHareketGetir(tentity, Tipler.TESCIL, tentity.TopTescil);
                hareket.SetTokenForInsert(tokenInfo);
                execs.Add(new TSqlExec() { Command = DatabaseCommandHelper.TakeInsertCommand(hareket).Replace("@IslemId", "@RMasterId"), Item = (IModelCoreBase)hareket });
                hareket = null;
            }
            if (tentity.TopGecikme != 0)
            {
                var hareket = bBSUyeHareketGetir(tentity, Tipler.TESCIL_GECIKME, tentity.TopGecikme);
                hareket.SetTokenForInsert(tokenInfo);
                execs.Add(new TSqlExec() { Command = DatabaseCommandHelper.TakeInsertCommand(hareket).Replace("@IslemId", "@RMasterId"), Item = (IModelCoreBase)hareket });
                hareket = null;
            }
            if (tentity.ToplamSoh != 0)
            {
                var hareket = bBSUyeHareketGetir(tentity, Tipler.SOH, tentity.ToplamSoh);
                hareket.SetTokenForInsert(tokenInfo);
                execs.Add(new TSqlExec() { Command = DatabaseCommandHelper.TakeInsertCommand(hareket).Replace("@IslemId", "@RMasterId"), Item = (IModelCoreBase)hareket });
                hareket = null;
            }

            if (tentity.TopGecAmme != 0)
            {
                var hareket = bBSUyeHareketGetir(tentity, Tipler.TESCIL_AMME_GECIKME, tentity.TopGecAmme);
                hareket.SetTokenForInsert(tokenInfo);
                execs.Add(new TSqlExec() { Command = DatabaseCommandHelper.TakeInsertCommand(hareket).Replace("@IslemId", "@RMasterId"), Item = (IModelCoreBase)hareket });
                hareket = null;
            }

            // A null or empty detail collection adds no stock commands, and the result then holds
            // only the master and movement commands.
            if (tentity.BeyannaneDetays != null && tentity.BeyannaneDetays.Any())
            {
                foreach (var beyannameDetay in tentity.BeyannaneDetays)
                {
                    // A non-zero Id means the declaration already has a stored key, so each detail
                    // goes through the update helper. When Id is 0, new stock movements are
                    // created instead.
                    if (tentity.Id != 0 && tentity.Id != 0)
                    {
                        // Each helper is awaited in turn, so the stock commands are appended in
                        // the same order as the detail lines.
                        var stockHareketExecs = await StokHareketGuncelle(beyannameDetay, tentity, tokenInfo, dbcontext, StopajTarihParametre);
                        execs.AddRange(stockHareketExecs);
                    }
                    else
                    {
                        var stockHareketExecs = await StokHareketOlustur(beyannameDetay, tentity, tokenInfo, dbcontext, StopajTarihParametre);
                        execs.AddRange(stockHareketExecs);
                    }
                }
            }

            return execs;
        }
        /// <summary>
        /// The delete command for the declaration itself is queued first, ahead of its movement
        /// rows and detail stock rows. This is the reverse of the parent-first insert order only in
        /// the sense that all commands still share one list.
        /// </summary>
        public async static Task<List<TSqlExec>> Delete<Tentity>(this Tentity tentity, TokenInfo tokenInfo, TSqlContext dbcontext) where Tentity : TescilBeyanname
        {
            var execs = new List<TSqlExec>();

            tentity.SetTokenForDelete(tokenInfo);
            execs.Add(new TSqlExec() { Command = DatabaseCommandHelper.TakeDeleteCommand(tentity), Item = (IModelCoreBase)tentity });
            // bBSUyeHareketKontrol returns an entry whether or not a stored row exists. An Id of 0
            // is treated as not found, so no delete is queued for that type.
            var tescil = await bBSUyeHareketKontrol(tentity, Tipler.TESCIL, tentity.TopTescil, dbcontext);
            if (tescil.Id != 0)
            {
                tescil.SetTokenForDelete(tokenInfo);
                execs.Add(new TSqlExec() { Command = DatabaseCommandHelper.TakeDeleteCommand(tescil), Item = (IModelCoreBase)tescil });
            }
            var tescilGecikme = await bBSUyeHareketKontrol(tentity, Tipler.TESCIL_GECIKME, tentity.TopGecikme, dbcontext);
            if (tescilGecikme.Id != 0)
            {
                tescilGecikme.SetTokenForDelete(tokenInfo);
                execs.Add(new TSqlExec() { Command = DatabaseCommandHelper.TakeDeleteCommand(tescilGecikme), Item = (IModelCoreBase)tescilGecikme });
            }

            // These also come from bBSUyeHareketKontrol, so each carries the Id of its stored
            // entry; a delete is issued only when the returned entry carries a non-zero Id.
            var stopaj = await bBSUyeHareketKontrol(tentity, Tipler.STOPAJ, tentity.TopStopaj, dbcontext);
            if (stopaj.Id != 0)
            {
                stopaj.SetTokenForDelete(tokenInfo);
                execs.Add(new TSqlExec() { Command = DatabaseCommandHelper.TakeDeleteCommand(stopaj), Item = (IModelCoreBase)stopaj });
            }
            var soh = await bBSUyeHareketKontrol(tentity, Tipler.SOH, tentity.ToplamSoh, dbcontext);
            if (soh.Id != 0)
            {
                soh.SetTokenForDelete(tokenInfo);
                execs.Add(new TSqlExec() { Command = DatabaseCommandHelper.TakeDeleteCommand(soh), Item = (IModelCoreBase)soh });
            }
            var tescilAmme = await bBSUyeHareketKontrol(tentity, Tipler.TESCIL_AMME_GECIKME, tentity.TopGecAmme, dbcontext);
            if (tescilAmme.Id != 0)
            {
                tescilAmme.SetTokenForDelete(tokenInfo);
                execs.Add(new TSqlExec() { Command = DatabaseCommandHelper.TakeDeleteCommand(tescilAmme), Item = (IModelCoreBase)tescilAmme });
            }

            // Unlike Insert, each detail here is handed to the removal helper without checking the
            // declaration's Id.
            if (tentity.BeyannaneDetays != null && tentity.BeyannaneDetays.Any())
            {
                foreach (var beyannameDetay in tentity.BeyannaneDetays)
                {
                    var stockHareketExecs = await StokHareketSil(beyannameDetay, tentity, tokenInfo, dbcontext);
                    execs.AddRange(stockHareketExecs);
                }
            }

            return execs;
        }
        /// <summary>
        /// Deletes a transfer record and its DevirBedel stock movement. Nothing is queued unless a
        /// TescilDevir with the same Id is found in the database.
        /// </summary>
        public async static Task<List<TSqlExec>> DeleteStockHareket<Tentity>(this Tentity tentity, TokenInfo tokenInfo,
            TSqlContext dbcontext) where Tentity : TescilDevir
        {
            var execs = new List<TSqlExec>();
            // This holds the stored transfer row, not a command list. It is only used to confirm
            // that the row exists, and the delete itself is built from the passed-in tentity.
            var execs2 = await dbcontext.FirstAsync<TescilDevir>(new { Id = tentity.Id });

            if (execs2 != null)
            {
                tentity.SetTokenForDelete(tokenInfo);
                execs.Add(new TSqlExec() { Command = DatabaseCommandHelper.TakeDeleteCommand(tentity), Item = (IModelCoreBase)tentity });
                // The stock movement is located by IslemDetayId equal to the transfer Id together
                // with the DevirBedel type.
                var stockHareketi = await dbcontext.FirstAsync<BBSStockHareket>(new { IslemDetayId = tentity.Id, IslemTipiId = Convert.ToInt32(StokHareketTipler.DevirBedel) });
                if (stockHareketi != null)
                {
                    // The delete entity takes the stored movement's Id, while its other fields are
                    // refilled from the transfer being deleted. IslemNo is the transfer Id as a
                    // string, so a transfer with Id 42 gives IslemNo "42".
                    var stockHareketRet = new BBSStockHareket()
                    {
                        Id = stockHareketi.Id,
                        IslemId = tentity.Id,
                        IslemTipiId = Convert.ToInt32(StokHareketTipler.DevirBedel),
                        IslemDetayId = tentity.Id,
                        BirimId = tentity.BirimId,
                        Miktar = tentity.Miktar,
                        StockId = tentity.StockId,
                        TescilTarih = tentity.Tarih,
                        FaturaTarih = tentity.Tarih,
                        IslemNo = tentity.Id.ToString(),
                        Tip = tentity.Tip
                    };

                    stockHareketRet.SetTokenForDelete(tokenInfo);
                    execs.Add(new TSqlExec() { Command = DatabaseCommandHelper.TakeDeleteCommand(stockHareketRet), Item = (IModelCoreBase)stockHareketRet });
                }
            }
            return execs;
        }
        /// <summary>
        /// Queues deletes for up to four dues-related member movements, one per movement type, each
        /// only when a stored entry is found. No command for the accrual record itself is added
        /// here.
        /// </summary>
        public async static Task<List<TSqlExec>> DeleteTahakkuk<Tentity>(this Tentity tentity, TokenInfo tokenInfo, TSqlContext dbcontext) where Tentity : UyeAidatTahakkuk
        {
            var execs = new List<TSqlExec>();
            // The total passed alongside each type comes from the accrual, such as TopAidat for
            // LISAN_AIDAT. The lookup helper receives it with the type when locating the stored
            // entry.
            var tahAidat = await bBSUyeHareketKontrol(tentity, Tipler.LISAN_AIDAT, tentity.TopAidat, dbcontext);
            if (tahAidat.Id != 0)
            {
                tahAidat.SetTokenForDelete(tokenInfo);
                execs.Add(new TSqlExec() { Command = DatabaseCommandHelper.TakeDeleteCommand(tahAidat), Item = (IModelCoreBase)tahAidat });
            }
            var tahAidatGec = await bBSUyeHareketKontrol(tentity, Tipler.LISANS_AIDAT_GEC, tentity.TopAidatGecikme, dbcontext);
            if (tahAidatGec.Id != 0)
            {
                tahAidatGec.SetTokenForDelete(tokenInfo);
                execs.Add(new TSqlExec() { Command = DatabaseCommandHelper.TakeDeleteCommand(tahAidatGec), Item = (IModelCoreBase)tahAidatGec });
            }
            var tahTugak = await bBSUyeHareketKontrol(tentity, Tipler.TUGAK, tentity.TopTugAideatGecikme, dbcontext);
            if (tahTugak.Id != 0)
            {
                tahTugak.SetTokenForDelete(tokenInfo);
                execs.Add(new TSqlExec() { Command = DatabaseCommandHelper.TakeDeleteCommand(tahTugak), Item = (IModelCoreBase)tahTugak });
            }
            var tahTeskon = await bBSUyeHareketKontrol(tentity, Tipler.TESKON, tentity.TopTugeskon, dbcontext);
            if (tahTeskon.Id != 0)
            {
                tahTeskon.SetTokenForDelete(tokenInfo);
                execs.Add(new TSqlExec() { Command = DatabaseCommandHelper.TakeDeleteCommand(tahTeskon), Item = (IModelCoreBase)tahTeskon });
            }
            // The list can be empty when none of the four movement types has a stored entry.
            return execs;
        }
    }
}
