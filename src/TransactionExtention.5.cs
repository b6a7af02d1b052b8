/*
 * Builds ordered lists of TSqlExec commands that save a transfer (TescilDevir) or declaration
 * (TescilBeyanname) record together with its dependent movement rows. Nothing is written here:
 * dbcontext is only read to decide between update and insert, and the caller runs the returned
 * list. When the master row is new, its insert carries an out parameter named RMasterId. The
 * dependent commands then have their link placeholders rewritten to @RMasterId, so they rely on
 * running after the master command.
 */
using Telvenor.Data;
using Telvenor.Exceptions;
using Telvenor.Model.General;
using Alpha.Tescil.Model.Entities;
using Alpha.UyeYonetim.Model;
using Alpha.UyeYonetim.Model.ContextModel;
using Dapper;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Alpha.UyeYonetim.Context;

public static partial class TransactionExtention
{
    /// <summary>
    /// Returns either two commands or, when a matching row exists but has no transfer-type stock
    /// movement, still two commands, with the master always first. The three branches are existing
    /// master with existing movement, existing master without movement, and new master.
    /// </summary>
    public static async Task<List<TSqlExec>> DevirHareketGuncelle<Tentity>(Tentity tentity, TokenInfo tokenInfo, TSqlContext dbcontext) where Tentity : TescilDevir
    {
        var commandlist = new List<TSqlExec>();

        // Decides between update and insert by looking the record up by its Id; a null result is
        // treated as a new record.
        var existDevir = await dbcontext.FirstAsync<TescilDevir>(new { tentity.Id });
        if (existDevir != null)
        {
            tentity.SetTokenForUpdate(tokenInfo);
            commandlist.Add(new TSqlExec { Command = DatabaseCommandHelper.TakeUpdateCommand(tentity), Item = tentity });

            //hareket
            var hareket = await dbcontext.FirstAsync<BBSStockHareket>(new { IslemId = tentity.Id, IslemTipiId = Convert.ToInt32(StokHareketTipler.DevirHareketi) });
            // The movement is matched on both IslemId and the transfer movement type, so movements
            // of other types that point at the same id are ignored.
            if (hareket != null)
            {
                // Reuses the found movement's Id so the update targets that row, and copies unit,
                // quantity, stock, date, member and type again from the transfer.
                var hareketEntity = new BBSStockHareket
                {
                    Id = hareket.Id,
                    IslemId = tentity.Id,
                    IslemTipiId = Convert.ToInt32(StokHareketTipler.DevirHareketi),
                    IslemDetayId = tentity.Id,
                    BirimId = tentity.BirimId,
                    Miktar = tentity.Miktar,
                    StockId = tentity.StockId,
                    TescilTarih = tentity.Tarih,
                    FaturaTarih = tentity.Tarih,
                    UyeId = tentity.UyeId,
                    IslemNo = tentity.Id.ToString(),
                    Tip = tentity.Tip
                };
                hareketEntity.SetTokenForUpdate(tokenInfo);
                // The master id is already known here, so the three link placeholders are replaced
                // by its literal text. For example, with Id 42 the text "@IslemId" in the command
                // becomes 42. "@IslemDetayId" is replaced before "@IslemId", and neither name
                // contains the other.
                commandlist.Add(new TSqlExec { Command = DatabaseCommandHelper.TakeUpdateCommand(hareketEntity).Replace("@IslemDetayId", tentity.Id.ToString()).Replace("@IslemId", tentity.Id.ToString()).Replace("@IslemNo", tentity.Id.ToString()), Item = hareketEntity });
            }
            else
            {
                // Same field mapping as the update branch but without Id, so a missing movement
                // for an existing transfer is created rather than updated. Unlike the new-master
                // branch, no Aciklama is set.
                var hareketEntity = new BBSStockHareket
                {
                    IslemId = tentity.Id,
                    IslemTipiId = Convert.ToInt32(StokHareketTipler.DevirHareketi),
                    IslemDetayId = tentity.Id,
                    BirimId = tentity.BirimId,
                    Miktar = tentity.Miktar,
                    StockId = tentity.StockId,
                    TescilTarih = tentity.Tarih,
                    FaturaTarih = tentity.Tarih,
                    UyeId = tentity.UyeId,
                    IslemNo = tentity.Id.ToString(),
                    Tip = tentity.Tip
                };
                hareketEntity.SetTokenForInsert(tokenInfo);
                commandlist.Add(new TSqlExec { Command = DatabaseCommandHelper.TakeInsertCommand(hareketEntity).Replace("@IslemDetayId", tentity.Id.ToString()).Replace("@IslemId", tentity.Id.ToString()).Replace("@IslemNo", tentity.Id.ToString()), Item = hareketEntity });
            }
        }
        else
        {
            tentity.SetTokenForInsert(tokenInfo);
            // The out parameter name RMasterId is what the later movement command refers to as
            // @RMasterId to pick up the id of the newly inserted transfer.
            commandlist.Add(new TSqlExec { Command = DatabaseCommandHelper.TakeInsertCommand(tentity), Item = tentity, SqlOut = new TSqlOutParams { OutParamName = "RMasterId" } });


            //hareket
            var hareketEntity = new BBSStockHareket
            {
                IslemId = tentity.Id,
                IslemTipiId = Convert.ToInt32(StokHareketTipler.DevirHareketi),
                IslemDetayId = tentity.Id,
                BirimId = tentity.BirimId,
                Miktar = tentity.Miktar,
                StockId = tentity.StockId,
                TescilTarih = tentity.Tarih,
                FaturaTarih = tentity.Tarih,
                UyeId = tentity.UyeId,
                IslemNo = tentity.Id.ToString(),
                Aciklama = "DEVİR HAREKETİ",
                Tip = tentity.Tip
            };
            hareketEntity.SetTokenForInsert(tokenInfo);
            // IslemId, IslemDetayId and IslemNo all become @RMasterId, so the movement is linked
            // to the transfer inserted by the previous command in this list. Reordering the list
            // would break that link.
            commandlist.Add(new TSqlExec { Command = DatabaseCommandHelper.TakeInsertCommand(hareketEntity).Replace("@IslemDetayId", "@RMasterId").Replace("@IslemId", "@RMasterId").Replace("@IslemNo", "@RMasterId"), Item = hareketEntity });
        }

        return commandlist;
    }

    /// <summary>
    /// Unlike DevirHareketGuncelle, this method never reads the database. It always emits an insert
    /// of the transfer plus an insert of its movement, matching the new-master branch of that
    /// method.
    /// </summary>
    public static async Task<List<TSqlExec>> StokHareketGuncelle<Tentity>(Tentity tentity, TokenInfo tokenInfo, TSqlContext dbcontext) where Tentity : TescilDevir
    {
        var commandlist = new List<TSqlExec>();

        // Insert metadata is set from tokenInfo before the command text is generated from the
        // entity.
        tentity.SetTokenForInsert(tokenInfo);
        commandlist.Add(new TSqlExec { Command = DatabaseCommandHelper.TakeInsertCommand(tentity), Item = tentity, SqlOut = new TSqlOutParams { OutParamName = "RMasterId" } });


        //hareket
        var hareketEntity = new BBSStockHareket
        {
            IslemId = tentity.Id,
            IslemTipiId = Convert.ToInt32(StokHareketTipler.DevirHareketi),
            IslemDetayId = tentity.Id,
            BirimId = tentity.BirimId,
            Miktar = tentity.Miktar,
            StockId = tentity.StockId,
            TescilTarih = tentity.Tarih,
            FaturaTarih = tentity.Tarih,
            UyeId = tentity.UyeId,
            IslemNo = tentity.Id.ToString(),
            Aciklama = "DEVİR HAREKETİ",
            Tip = tentity.Tip
        };
        hareketEntity.SetTokenForInsert(tokenInfo);
        commandlist.Add(new TSqlExec { Command = DatabaseCommandHelper.TakeInsertCommand(hareketEntity).Replace("@IslemDetayId", "@RMasterId").Replace("@IslemId", "@RMasterId").Replace("@IslemNo", "@RMasterId"), Item = hareketEntity });

        return commandlist;
    }

    /// <summary>
    /// The declaration is always updated. Up to four member movements are added, one for each
    /// nonzero total, followed by the commands built for every detail line.
    /// </summary>
    public static async Task<List<TSqlExec>> BeyannameGuncelle<Tentity>(Tentity tentity, TokenInfo tokenInfo, TSqlContext dbcontext, bool StopajTarihParametre) where Tentity : TescilBeyanname
    {
        var commandlist = new List<TSqlExec>();

        tentity.SetTokenForUpdate(tokenInfo);
        // This command is an update, yet it still declares RMasterId, because the insert branches
        // below link through @RMasterId rather than a literal id.
        commandlist.Add(new TSqlExec { Command = DatabaseCommandHelper.TakeUpdateCommand(tentity), Item = tentity, SqlOut = new TSqlOutParams { OutParamName = "RMasterId" } });

        //resmi
        var resmiBorc = await bBSUyeHareketKontrol(tentity, Tipler.ResmSenedFarki, tentity.TopTescil, dbcontext);
        // An existing movement (nonzero Id) is updated only when the total is nonzero. When the
        // total is zero, no command is added at all, whether or not a movement exists. The same
        // rule applies to the three blocks below.
        if (resmiBorc.Id != 0 && tentity.TopTescil != 0)
        {
            resmiBorc.SetTokenForUpdate(tokenInfo);
            commandlist.Add(new TSqlExec { Command = DatabaseCommandHelper.TakeUpdateCommand(resmiBorc), Item = resmiBorc });
        }
        else if (tentity.TopTescil != 0)
        {
            resmiBorc.SetTokenForInsert(tokenInfo);
            // Only @IslemId is rewritten here, unlike the stock movement inserts, which also
            // rewrite IslemDetayId and IslemNo.
            commandlist.Add(new TSqlExec { Command = DatabaseCommandHelper.TakeInsertCommand(resmiBorc).Replace("@IslemId", "@RMasterId"), Item = resmiBorc });
        }

        //resmi gecikme
        var resmiGecikme = await bBSUyeHareketKontrol(tentity, Tipler.ResmiGecikmeFarki, tentity.TopGecikme, dbcontext);
        // Same rule as the official debt block, keyed on TopGecikme and the delay-difference type.
        if (resmiGecikme.Id != 0 && tentity.TopGecikme != 0)
        {
            resmiGecikme.SetTokenForUpdate(tokenInfo);
            commandlist.Add(new TSqlExec { Command = DatabaseCommandHelper.TakeUpdateCommand(resmiGecikme), Item = resmiGecikme });
        }
        else if (tentity.TopGecikme != 0)
        {
            resmiGecikme.SetTokenForInsert(tokenInfo);
            commandlist.Add(new TSqlExec { Command = DatabaseCommandHelper.TakeInsertCommand(resmiGecikme).Replace("@IslemId", "@RMasterId"), Item = resmiGecikme });
        }

        //soh
        var soh = await bBSUyeHareketKontrol(tentity, Tipler.Soh, tentity.ToplamSoh, dbcontext);
        // Same rule, keyed on ToplamSoh.
        if (soh.Id != 0 && tentity.ToplamSoh != 0)
        {
            soh.SetTokenForUpdate(tokenInfo);
            commandlist.Add(new TSqlExec { Command = DatabaseCommandHelper.TakeUpdateCommand(soh), Item = soh });
        }
        else if (tentity.ToplamSoh != 0)
        {
            soh.SetTokenForInsert(tokenInfo);
            commandlist.Add(new TSqlExec { Command = DatabaseCommandHelper.TakeInsertCommand(soh).Replace("@IslemId", "@RMasterId"), Item = soh });
        }

        //Gecikme Amme
        var gecAmme = await bBSUyeHareketKontrol(tentity, Tipler.GecPrimAmmePayi, tentity.TopGecAmme, dbcontext);
        // Same rule, keyed on TopGecAmme.
        if (gecAmme.Id != 0 && tentity.TopGecAmme != 0)
        {
            gecAmme.SetTokenForUpdate(tokenInfo);
            commandlist.Add(new TSqlExec { Command = DatabaseCommandHelper.TakeUpdateCommand(gecAmme), Item = gecAmme });
        }
        else if (tentity.TopGecAmme != 0)
        {
            gecAmme.SetTokenForInsert(tokenInfo);
            commandlist.Add(new TSqlExec { Command = DatabaseCommandHelper.TakeInsertCommand(gecAmme).Replace("@IslemId", "@RMasterId"), Item = gecAmme });
        }

        //detay
        if (tentity.BeyannaneDetays != null && tentity.BeyannaneDetays.Any())
        {
            // Detail commands are appended after all header and movement commands, so they come
            // after the RMasterId-producing update in the list.
            foreach (var detay in tentity.BeyannaneDetays)
            {
                // This call passes five arguments, including the parent declaration and
                // StopajTarihParametre, so it resolves to a different overload from the
                // three-argument StokHareketGuncelle above.
                var detayCommands = await StokHareketGuncelle<TescilBeyannameDetay>(detay, tentity, tokenInfo, dbcontext, StopajTarihParametre);
                commandlist.AddRange(detayCommands);
            }
        }
        // When BeyannaneDetays is null or empty, the list holds only the declaration update and
        // any movement commands.
        return commandlist;
    }

}
