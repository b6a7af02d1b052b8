/*
 * Builds, for a dues accrual, ordered lists of SQL commands that insert, update or delete it
 * together with its debit movement rows: one row for the accrued amount and, when there is a late
 * fee, a second row for that fee. No method runs its commands; each returns them with the
 * accrual's own command first and the movement commands after it. Insert links the movement rows
 * to the new accrual through the output parameter named RMasterId. Update and delete first look up
 * existing movement rows by accrual id and movement type, then decide which command each row
 * needs.
 */
using Telvenor.Data;
using Telvenor.Model.General;
using Alpha.UyeAidat.Model.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Alpha.UyeYonetim.Context
{
    public static partial class TransactionExtention
    {
        /// <summary>
        /// Produces the accrual insert followed by one or two movement inserts; nothing is read
        /// from the database, so the list depends only on the entity's current values.
        /// </summary>
        public static async Task<List<TSqlExec>> GetInsertCommand<Tentity>(this TSqlContext dbcontext, Tentity tentity, TokenInfo tokenInfo) where Tentity : UyeAidatTahakkuk
        {
            var result = new List<TSqlExec>();

            #region UyeAidatTahakkuk Insert Command
            // The split date starts equal to the accrual date and is set before the insert command
            // is taken, so the new row carries it.
            tentity.ParcalanmaTarihi = tentity.TahakkukTarihi;
            // Token fields are stamped on the entity before its insert command is taken.
            tentity.SetTokenForInsert(tokenInfo);
            // SqlOut names the output parameter RMasterId; the movement commands below rewrite
            // their @IslemId placeholder to this name instead of relying on tentity.Id.
            result.Add(new TSqlExec()
            {
                Command = tentity.TakeInsertCommand(),
                Item = tentity,
                SqlOut = new TSqlOutParams()
                {
                    OutParamName = "RMasterId"
                }
            });
            #endregion

            #region BBS Uye Hareket Insert Command (Borç-Tahakkuk) - Masraf
            {
                var hareket = new Model.ContextModel.BBSUyeHareket()
                {
                    IslemId = tentity.Id,
                    IslemTipiId = System.Convert.ToInt32(Model.ContextModel.Tipler.UyeAidatTahakkuk), // 5
                    Tarih = tentity.OdemeTarihi,
                    UyeId = tentity.SicilId,
                    IslemNo = tentity.TahakkukNo.ToString(),
                    Tip = "B",
                    KarsiIslemId = null,
                    KarsiIslemTipiId = null,
                    Tutar = System.Convert.ToDouble(tentity.TahakkukTutari),
                };
                hareket.SetTokenForInsert(tokenInfo);
                // Replace swaps every "@IslemId" in the generated text for "@RMasterId", so the
                // row's IslemId comes from the accrual insert's output parameter; this relies on
                // the accrual command, first in the list, having set it.
                result.Add(new TSqlExec()
                {
                    Command = hareket.TakeInsertCommand().Replace("@IslemId", "@RMasterId"),
                    Item = hareket
                });
            }
            #endregion

            #region BBS Uye Hareket Insert Command (Borç-GecikmeTutari) - Masraf
            // The late-fee row is written only for a non-null, non-zero fee, so a fee of 0 or null
            // yields two commands instead of three.
            if (tentity.GecikmeTutari is not null && tentity.GecikmeTutari != 0)
            {
                var hareket = new Model.ContextModel.BBSUyeHareket()
                {
                    IslemId = tentity.Id,
                    IslemTipiId = System.Convert.ToInt32(Model.ContextModel.Tipler.UyeAidatTahakkukGecikme), // 6
                    Tarih = tentity.OdemeTarihi,
                    UyeId = tentity.SicilId,
                    IslemNo = tentity.TahakkukNo.ToString(),
                    Tip = "B",
                    KarsiIslemId = null,
                    KarsiIslemTipiId = null,
                    Tutar = System.Convert.ToDouble(tentity.GecikmeTutari),
                };
                hareket.SetTokenForInsert(tokenInfo);
                // Same rewrite as for the accrual-amount row, so both movement rows point at the
                // same new accrual.
                result.Add(new TSqlExec()
                {
                    Command = hareket.TakeInsertCommand().Replace("@IslemId", "@RMasterId"),
                    Item = hareket
                });
            }
            #endregion

            // Two or three commands, accrual insert first.
            return result;
        }

        /// <summary>
        /// Builds the commands for a changed accrual: the accrual update, then for each ledger type
        /// either an update of the existing row or an insert when none is found; a late-fee row
        /// whose fee is now zero is deleted. Lookups run now, before any command in the list
        /// executes.
        /// </summary>
        public static async Task<List<TSqlExec>> GetUpdateCommand<Tentity>(this TSqlContext dbcontext, Tentity tentity, TokenInfo tokenInfo) where Tentity : UyeAidatTahakkuk
        {
            var result = new List<TSqlExec>();

            #region UyeAidatTahakkuk Update Command
            // The lookups below filter by tentity.Id, so the entity must already carry its stored
            // key.
            tentity.SetTokenForUpdate(tokenInfo);
            // The output parameter is declared under the same name as in the insert path.
            result.Add(new TSqlExec()
            {
                Command = tentity.TakeUpdateCommand(),
                Item = tentity,
                SqlOut = new TSqlOutParams()
                {
                    OutParamName = "RMasterId"
                }
            });
            #endregion

            #region BBS Uye Hareket Update Command (Borç-Tahakkuk) - Masraf
            {
                // Finds the existing accrual-amount row by accrual id and movement type; a null
                // result means none exists, and an insert is built instead.
                var sqlExecData = await dbcontext.FirstAsync<Model.ContextModel.BBSUyeHareket>(new { IslemId = tentity.Id, IslemTipiId = System.Convert.ToInt32(Model.ContextModel.Tipler.UyeAidatTahakkuk) });
                if (sqlExecData is not null)
                {
                    // Reuses the found row's Id so the update targets it; every other column is
                    // rebuilt from the accrual, overwriting what the row held. A null amount
                    // becomes 0 and is rounded to two places away from zero, so 10.125 gives
                    // 10.13.
                    var hareket = new Model.ContextModel.BBSUyeHareket()
                    {
                        Id = sqlExecData.Id,
                        IslemId = tentity.Id,
                        IslemTipiId = System.Convert.ToInt32(Model.ContextModel.Tipler.UyeAidatTahakkuk), // 5
                        Tarih = tentity.OdemeTarihi,
                        UyeId = tentity.SicilId,
                        IslemNo = tentity.TahakkukNo.ToString(),
                        Tip = "B",
                        KarsiIslemId = null,
                        KarsiIslemTipiId = null,
                        Tutar = System.Math.Round(tentity.TahakkukTutari ?? 0, 2, MidpointRounding.AwayFromZero),
                    };
                    hareket.SetTokenForUpdate(tokenInfo);
                    result.Add(new TSqlExec()
                    {
                        Command = hareket.TakeUpdateCommand(),
                        Item = hareket
                    });
                }
                else
                {
                    // Same values as the update branch but without an Id, for an accrual whose
                    // movement row does not exist yet.
                    var hareket = new Model.ContextModel.BBSUyeHareket()
                    {
                        IslemId = tentity.Id,
                        IslemTipiId = System.Convert.ToInt32(Model.ContextModel.Tipler.UyeAidatTahakkuk), // 5
                        Tarih = tentity.OdemeTarihi,
                        UyeId = tentity.SicilId,
                        IslemNo = tentity.TahakkukNo.ToString(),
                        Tip = "B",
                        KarsiIslemId = null,
                        KarsiIslemTipiId = null,
                        Tutar = System.Math.Round(tentity.TahakkukTutari ?? 0, 2, MidpointRounding.AwayFromZero),
                    };
                    hareket.SetTokenForInsert(tokenInfo);
                    // The placeholder is replaced by the id's text rather than a parameter name,
                    // putting the known accrual id into the SQL as a literal; for id 42,
                    // "@IslemId" becomes "42".
                    result.Add(new TSqlExec()
                    {
                        Command = hareket.TakeInsertCommand().Replace("@IslemId", tentity.Id.ToString()),
                        Item = hareket
                    });
                }
            }
            #endregion

            #region BBS Uye Hareket Update Command (Borç-GecikmeTutari) - Masraf
            {
                // Four outcomes follow from this lookup: row and fee give an update; row but no
                // fee gives a delete; fee but no row gives an insert; neither gives no command.
                var sqlExecData = await dbcontext.FirstAsync<Model.ContextModel.BBSUyeHareket>(new { IslemId = tentity.Id, IslemTipiId = System.Convert.ToInt32(Model.ContextModel.Tipler.UyeAidatTahakkukGecikme) });
                if (sqlExecData is not null)
                {
                    // If a late-fee row exists but the fee is now null or zero, the row is
                    // removed, so the ledger keeps no stale late-fee debit.
                    if (tentity.GecikmeTutari is not null && tentity.GecikmeTutari != 0)
                    {
                        var hareket = new Model.ContextModel.BBSUyeHareket()
                        {
                            Id = sqlExecData.Id,
                            IslemId = tentity.Id,
                            IslemTipiId = System.Convert.ToInt32(Model.ContextModel.Tipler.UyeAidatTahakkukGecikme), // 6
                            Tarih = tentity.OdemeTarihi,
                            UyeId = tentity.SicilId,
                            IslemNo = tentity.TahakkukNo.ToString(),
                            Tip = "B",
                            KarsiIslemId = null,
                            KarsiIslemTipiId = null,
                            Tutar = System.Math.Round(tentity.GecikmeTutari ?? 0, 2, MidpointRounding.AwayFromZero),
                        };
                        hareket.SetTokenForUpdate(tokenInfo);
                        result.Add(new TSqlExec()
                        {
                            Command = hareket.TakeUpdateCommand(),
                            Item = hareket
                        });
                    }
                    else
                    {
                        // The fetched row itself is deleted, so its Id and stored values are used
                        // as read from the database.
                        sqlExecData.SetTokenForDelete(tokenInfo);
                        result.Add(new TSqlExec() { Command = sqlExecData.TakeDeleteCommand(), Item = sqlExecData });
                    }
                }
                else
                {
                    // With no existing row, a late fee that is null or zero adds nothing.
                    if (tentity.GecikmeTutari is not null && tentity.GecikmeTutari != 0)
                    {
                        var hareket = new Model.ContextModel.BBSUyeHareket()
                        {
                            IslemId = tentity.Id,
                            IslemTipiId = System.Convert.ToInt32(Model.ContextModel.Tipler.UyeAidatTahakkukGecikme), // 6
                            Tarih = tentity.OdemeTarihi,
                            UyeId = tentity.SicilId,
                            IslemNo = tentity.TahakkukNo.ToString(),
                            Tip = "B",
                            KarsiIslemId = null,
                            KarsiIslemTipiId = null,
                            Tutar = System.Math.Round(tentity.GecikmeTutari ?? 0, 2, MidpointRounding.AwayFromZero),
                        };
                        // Same literal-id substitution as in the accrual-amount insert above.
                        hareket.SetTokenForInsert(tokenInfo);
                        result.Add(new TSqlExec()
                        {
                            Command = hareket.TakeInsertCommand().Replace("@IslemId", tentity.Id.ToString()),
                            Item = hareket
                        });
                    }
                }
            }
            #endregion

            return result;
        }

        /// <summary>
        /// Builds the accrual delete followed by deletes for whichever of the two movement rows
        /// currently exist; a row that is not found is skipped.
        /// </summary>
        public static async Task<List<TSqlExec>> GetDeleteCommand<Tentity>(this TSqlContext dbcontext, Tentity tentity, TokenInfo tokenInfo) where Tentity : UyeAidatTahakkuk
        {
            var result = new List<TSqlExec>();

            #region UyeAidatTahakkuk Delete Command
            // The accrual delete is placed ahead of the deletes for its movement rows.
            tentity.SetTokenForDelete(tokenInfo);
            result.Add(new TSqlExec()
            {
                Command = tentity.TakeDeleteCommand(),
                Item = tentity
            });
            #endregion

            #region BBS Uye Hareket Delete Command (Borç-Tahakkuk) - Masraf
            {
                // The lookup runs while the list is being built, before any command executes, so
                // the row is still found even though the accrual delete precedes it in the list.
                var sqlExecData = await dbcontext.FirstAsync<Model.ContextModel.BBSUyeHareket>(new { IslemId = tentity.Id, IslemTipiId = System.Convert.ToInt32(Model.ContextModel.Tipler.UyeAidatTahakkuk) });
                if (sqlExecData is not null)
                {
                    // Carries the found row's Id; the other columns are rebuilt from the accrual,
                    // with Tutar taken from OdemeTutari.
                    var hareket = new Model.ContextModel.BBSUyeHareket()
                    {
                        Id = sqlExecData.Id,
                        IslemId = tentity.Id,
                        IslemTipiId = System.Convert.ToInt32(Model.ContextModel.Tipler.UyeAidatTahakkuk), // 5
                        Tarih = tentity.OdemeTarihi,
                        UyeId = tentity.SicilId,
                        IslemNo = tentity.TahakkukNo.ToString(),
                        Tip = "B",
                        KarsiIslemId = null,
                        KarsiIslemTipiId = null,
                        Tutar = System.Convert.ToDouble(tentity.OdemeTutari),
                    };
                    hareket.SetTokenForDelete(tokenInfo);
                    result.Add(new TSqlExec()
                    {
                        Command = hareket.TakeDeleteCommand(),
                        Item = hareket
                    });
                }
            }
            #endregion

            #region BBS Uye Hareket Delete Command (Borç-GecikmeTutari) - Masraf
            {
                // A late-fee row is deleted whenever one exists, whatever the accrual's current
                // fee.
                var sqlExecData = await dbcontext.FirstAsync<Model.ContextModel.BBSUyeHareket>(new { IslemId = tentity.Id, IslemTipiId = System.Convert.ToInt32(Model.ContextModel.Tipler.UyeAidatTahakkukGecikme) });
                if (sqlExecData is not null)
                {
                    var hareket = new Model.ContextModel.BBSUyeHareket()
                    {
                        Id = sqlExecData.Id,
                        IslemId = tentity.Id,
                        IslemTipiId = System.Convert.ToInt32(Model.ContextModel.Tipler.UyeAidatTahakkukGecikme), // 6
                        Tarih = tentity.OdemeTarihi,
                        UyeId = tentity.SicilId,
                        IslemNo = tentity.TahakkukNo.ToString(),
                        Tip = "B",
                        KarsiIslemId = null,
                        KarsiIslemTipiId = null,
                        Tutar = System.Convert.ToDouble(tentity.GecikmeTutari),
                    };
                    hareket.SetTokenForDelete(tokenInfo);
                    result.Add(new TSqlExec()
                    {
                        Command = hareket.TakeDeleteCommand(),
                        Item = hareket
                    });
                }
            }
            #endregion

            // One to three commands, depending on which movement rows were found.
            return result;
        }
    }
}
