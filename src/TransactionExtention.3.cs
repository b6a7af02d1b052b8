/*
 * Builds, without running them, the ordered list of insert commands for one registration
 * declaration detail: the detail row itself, stock movement rows for the product or its
 * components, and an optional withholding member movement. Lookups against the stock and
 * registration tables run right away through the context to pick units, conversion factors, type
 * groups and the sales mode, while the inserts are only collected as TSqlExec entries for the
 * caller to run. The detail insert comes first and names RIslemDetayId as its output, and each
 * later command is rewritten to use that name and @RMasterId in place of its own id parameters.
 */
using Telvenor.Data;
using Telvenor.Exceptions;
using Telvenor.Model.General;
using Alpha.Tescil.Model.Entities;
using Alpha.UyeYonetim.Model;
using Alpha.UyeYonetim.Model.ContextModel;

namespace Alpha.UyeYonetim.Context
{
    public static partial class TransactionExtention
    {
        /// <summary>
        /// Returns the commands in the order they must run. The entry row(s) and one exit row for
        /// the product are always added once the registration type is found; the withholding row is
        /// added only when its conditions below hold.
        /// </summary>
        public static async Task<List<TSqlExec>> CreateTranSactionTescilHareketTemlikatBedelde<Tentity>(Tentity tentity, TSqlContext dbcontext, TescilBeyanname masterinfo, TokenInfo tokenInfo, bool StopajTarihParametre) where Tentity : TescilBeyannameDetay
        {
            // Error 9000 stops the build before any command is collected when no master
            // declaration is given.
            if (masterinfo == null) throw new TelvenorException<UyeYonetimErrorCodesModel>(9000, new object[] { });
            List<TSqlExec> tSqlExecs = new List<TSqlExec>();

            tentity.SetTokenForInsert(tokenInfo);
            // The detail insert must stay first in the list: its @BeyannameId becomes @RMasterId,
            // and it declares RIslemDetayId as output, the name every stock and withholding insert
            // below uses in place of its own detail id.
            tSqlExecs.Add(new TSqlExec { Command = tentity.TakeInsertCommand().Replace("@BeyannameId", "@RMasterId"), Item = tentity, SqlOut = new TSqlOutParams { OutParamName = "RIslemDetayId" } });


            TescilTipTanim sicilTip = await dbcontext.FirstAsync<TescilTipTanim>(new
            {
                Id = masterinfo.TescilTipId
            });

            // Despite its name, this holds the movement quantity, either the detail's Miktar as is
            // or Miktar scaled by the stock's conversion factor.
            double stokBirimId = 0;

            long? stockBirim = await dbcontext.QueryFirstOrDefaultAsync<long?>("select ISNULL(VarsayilanBirimId,0) as VarsayilanBirimId from TblStockMaster where Id = @Id", new { Id = tentity.UrunId });

            // A missing stock row gives null, and null != 0 is true, so it also enters this
            // branch; BirimId then falls back to 0 if it was unset.
            if (stockBirim != 0)
            {
                if (tentity.BirimId == 0) tentity.BirimId = stockBirim == null ? 0 : (long)stockBirim;
                // Looks up the factor for this stock that converts the unit coded 'Ad' to the unit
                // coded 'Kg'.
                long? BirimCarpan = await dbcontext.QueryFirstOrDefaultAsync<long?>("SELECT Deger FROM TblStockBirimDonusum WHERE  StockId = @StockId AND BirimId = (SELECT        TOP 1 Id   FROM  TblStockBirim  WHERE Kod = 'Ad' ) AND DonusumBirimId = (SELECT TOP 1 Id    FROM  TblStockBirim   WHERE  Kod = 'Kg') ", new { StockId = tentity.UrunId });

                // A null long? prints as an empty string, so this branch means no conversion row
                // was found and Miktar is used unscaled.
                if (String.IsNullOrEmpty(BirimCarpan.ToString()))
                {
                    stokBirimId = tentity.Miktar;
                }
                else
                {
                    // Example: factor 50 and Miktar 3 give a quantity of 150.
                    stokBirimId = (double)(BirimCarpan * tentity.Miktar);
                }

            }
            else
            {
                stokBirimId = tentity.Miktar;
            }

            // Stock type group of the product, copied onto the product's entry and exit rows.
            var gruptd = await dbcontext.QueryFirstOrDefaultAsync<long?>("select StockTipGrupId from TblStockTipGrupEslestirme where StockId = @StockId", new { StockId = tentity.UrunId });


            // The registration type decides which member is on the entry side and which on the
            // exit side; if it is not found, error 9001 is thrown and no list is returned.
            if (sicilTip != null)
            {
                // Only component definitions with EtDonusum = 0 are read, one row per component
                // line of this product.
                IEnumerable<Bilesen> bilesen = await dbcontext.Listele<Bilesen>("SELECT     dbo.TblStockBilesenTanim.UstStockId, dbo.TblStockBilesenTanim.UstStockMiktar, dbo.TblStockBilesenTanimDetay.StockMiktar, dbo.TblStockBilesenTanimDetay.Tip, dbo.TblStockBilesenTanimDetay.StockId, dbo.TblStockBilesenTanimDetay.BirimId, dbo.TblStockBilesenTanim.Id\nFROM        dbo.TblStockBilesenTanim INNER JOIN\n                  dbo.TblStockBilesenTanimDetay ON dbo.TblStockBilesenTanim.Id = dbo.TblStockBilesenTanimDetay.BilesenId\nWHERE dbo.TblStockBilesenTanim.UstStockId = @UrunId AND dbo.TblStockBilesenTanim.EtDonusum = 0", new { UrunId = tentity.UrunId });
                foreach (Bilesen item in bilesen)
                {

                    // Each component has its own default unit and type group, looked up per line,
                    // so a product with many components costs two queries per component.
                    long? bilesenBirim = await dbcontext.QueryFirstOrDefaultAsync<long?>("select ISNULL(VarsayilanBirimId,0) as VarsayilanBirimId from TblStockMaster where Id = @Id", new { Id = item.StockId });
                    long? bilesenTD = await dbcontext.QueryFirstOrDefaultAsync<long?>("select StockTipGrupId from TblStockTipGrupEslestirme where StockId = @StockId  ", new { StockId = item.StockId });

                    // Entry row for one component: when the component's default unit id is 9 it
                    // takes the computed quantity, otherwise the detail's Adet or 0. The member is
                    // the master's SicilId when UstTip is "A", else the detail's SicilAltId.
                    BBSStockHareket bbsuyehareketBilesenMiktar = new BBSStockHareket
                    {
                        IslemId = tentity.BeyannameId,
                        IslemTipiId = Convert.ToInt32(StokHareketTipler.Urun),
                        IslemDetayId = tentity.Id,
                        BirimId = bilesenBirim == null ? 0 : (long)bilesenBirim,
                        Miktar = bilesenBirim is 9 ? stokBirimId : tentity.Adet ?? 0,
                        Miktar2 = tentity.Adet ?? 0,
                        StockId = (long)item.StockId,
                        TescilTarih = masterinfo.TescilTarihi,
                        FaturaTarih = tentity.FatMusTarih,
                        UyeId = (sicilTip.UstTip == "A" ? masterinfo.SicilId : tentity.SicilAltId),
                        IslemNo = masterinfo.TescilNo.ToString(),
                        Aciklama = masterinfo.TescilTipId == 4 ? masterinfo.TescilNo.ToString() + " NOLU DIŞ BORSA TESCİLİNE İSTİNADEN" : masterinfo.TescilNo.ToString() + " NOLU TESCİLE İSTİNADEN",
                        Tip = "G",
                        Bilesen = true,
                        AyDonem = masterinfo.HareketAyId,
                        YilDonem = masterinfo.HareketYilId,
                        MahsulYili = tentity.MahsulYili,
                        StockTipGrupId = bilesenTD.Equals("") ? null : bilesenTD
                    };


                    bbsuyehareketBilesenMiktar.SetTokenForInsert(tokenInfo);
                    tSqlExecs.Add(new TSqlExec { Command = bbsuyehareketBilesenMiktar.TakeInsertCommand().Replace("@IslemDetayId", "@RIslemDetayId").Replace("@IslemId", "@RMasterId"), Item = bbsuyehareketBilesenMiktar });

                }

                // When the product has components, its own entry row is skipped and only the
                // component rows record the entry.
                if (!bilesen.Any())
                {
                    BBSStockHareket bbsuyehareketGiris = new BBSStockHareket
                    {
                        IslemId = tentity.BeyannameId,
                        IslemTipiId = Convert.ToInt32(StokHareketTipler.Urun),
                        IslemDetayId = tentity.Id,
                        BirimId = stockBirim == null ? 0 : (long)stockBirim,
                        Miktar = stokBirimId,
                        Miktar2 = tentity.Adet ?? 0,
                        StockId = tentity.UrunId,
                        TescilTarih = masterinfo.TescilTarihi,
                        FaturaTarih = tentity.FatMusTarih,
                        UyeId = (sicilTip.UstTip == "A" ? masterinfo.SicilId : tentity.SicilAltId),
                        IslemNo = masterinfo.TescilNo.ToString(),
                        Aciklama = masterinfo.TescilTipId == 4 ? masterinfo.TescilNo.ToString() + " NOLU DIŞ BORSA TESCİLİNE İSTİNADEN" : masterinfo.TescilNo.ToString() + " NOLU TESCİLE İSTİNADEN",
                        Tip = "G",
                        Bilesen = false,
                        AyDonem = masterinfo.HareketAyId,
                        YilDonem = masterinfo.HareketYilId,
                        MahsulYili = tentity.MahsulYili,
                        StockTipGrupId = gruptd.Equals("") ? null : gruptd
                    };

                    bbsuyehareketGiris.SetTokenForInsert(tokenInfo);
                    tSqlExecs.Add(new TSqlExec { Command = bbsuyehareketGiris.TakeInsertCommand().Replace("@IslemDetayId", "@RIslemDetayId").Replace("@IslemId", "@RMasterId"), Item = bbsuyehareketGiris });
                }

                // Exit row for the product itself, added whether or not components exist. Its
                // member is the reverse of the entry rows: SicilAltId when UstTip is "A",
                // otherwise the master's SicilId.
                BBSStockHareket bbsuyehareketCikis = new BBSStockHareket
                {
                    IslemId = tentity.BeyannameId,
                    IslemTipiId = Convert.ToInt32(StokHareketTipler.Urun),
                    IslemDetayId = tentity.Id,
                    BirimId = stockBirim == null ? 0 : (long)stockBirim,
                    Miktar = stokBirimId,
                    Miktar2 = tentity.Adet ?? 0,
                    StockId = tentity.UrunId,
                    TescilTarih = masterinfo.TescilTarihi,
                    FaturaTarih = tentity.FatMusTarih,
                    UyeId = (sicilTip.UstTip == "A" ? tentity.SicilAltId : masterinfo.SicilId),
                    IslemNo = masterinfo.TescilNo.ToString(),
                    Aciklama = masterinfo.TescilTipId == 4 ? masterinfo.TescilNo.ToString() + " NOLU DIŞ BORSA TESCİLİNE İSTİNADEN" : masterinfo.TescilNo.ToString() + " NOLU TESCİLE İSTİNADEN",
                    Tip = "C",
                    Bilesen = false,
                    AyDonem = masterinfo.HareketAyId,
                    YilDonem = masterinfo.HareketYilId,
                    MahsulYili = tentity.MahsulYili,
                    StockTipGrupId = gruptd.Equals("") ? null : gruptd
                };

                bbsuyehareketCikis.SetTokenForInsert(tokenInfo);
                tSqlExecs.Add(new TSqlExec { Command = bbsuyehareketCikis.TakeInsertCommand().Replace("@IslemDetayId", "@RIslemDetayId").Replace("@IslemId", "@RMasterId"), Item = bbsuyehareketCikis });

                // A withholding movement is considered only for a nonzero Stopaj. The master's
                // sales mode wins; the detail's SatisSekliAltId is checked only when the master
                // has none.
                if (tentity.Stopaj != 0)
                {
                    if (masterinfo.SatisSekliId.HasValue)
                    {
                        // The sales mode counts only if it is flagged with TeminatStopajHesapla =
                        // 1; otherwise no withholding row is added.
                        IEnumerable<long?> satisSekli = await dbcontext.Listele<long?>("select Id from TblTescilSatisSekli where  ISNULL(TeminatStopajHesapla,0) =1 and Id= @Id", new { Id = masterinfo.SatisSekliId });
                        if (satisSekli.Any())
                        {
                            long? stopajUyeId = 0;
                            // When set, the withholding is dated to the movement period and
                            // charged to the detail's SicilAltId. When not set, the detail's
                            // existing FatMusTarih and the master's SicilId are used.
                            if (StopajTarihParametre)
                            {
                                string yil = await dbcontext.QueryFirstOrDefaultAsync<string>("select Adi from TblTescilHareketYilTanim where Id = @Id", new { Id = masterinfo.HareketYilId });
                                // The month code is padded to two digits so the built string has
                                // the "01.MM.yyyy" form.
                                string ay = await dbcontext.QueryFirstOrDefaultAsync<string>("select  case when LEN(Kod) = 1 then '0'+Kod else Kod end Kod  from TblTescilHareketAyTanim where Id = @Id", new { Id = masterinfo.HareketAyId });
                                // Overwrites FatMusTarih on the caller's detail entity with
                                // midnight on the first day of the movement period; the parse uses
                                // the current culture.
                                tentity.FatMusTarih = DateTime.Parse(DateTime.Parse("01." + ay + "." + yil).ToString("dd.MM.yyyy"));
                                stopajUyeId = tentity.SicilAltId;
                            }
                            else
                            {
                                stopajUyeId = masterinfo.SicilId;
                            }

                            BBSUyeHareket stopajHareket = bBSUyeHareketGetirStopaj(masterinfo, Tipler.Stopaj, tentity.Stopaj, tentity.FatMusTarih, tentity.Id, stopajUyeId);
                            stopajHareket.SetTokenForInsert(tokenInfo);
                            // Here @IslemId, not @IslemDetayId, is mapped to @RIslemDetayId, so
                            // the withholding row is linked to the new detail id.
                            tSqlExecs.Add(new TSqlExec { Command = stopajHareket.TakeInsertCommand().Replace("@IslemId", "@RIslemDetayId"), Item = stopajHareket });
                        }
                    }
                    else if (tentity.SatisSekliAltId.HasValue)
                    {
                        // Same check as the master branch, but against the detail's own sales
                        // mode.
                        IEnumerable<long?> satisSekliAlt = await dbcontext.Listele<long?>("select Id from TblTescilSatisSekli where  ISNULL(TeminatStopajHesapla,0) =1 and Id= @Id", new { Id = tentity.SatisSekliAltId });
                        if (satisSekliAlt.Any())
                        {
                            long? stopajUyeId = 0;
                            if (StopajTarihParametre)
                            {
                                string yil = await dbcontext.QueryFirstOrDefaultAsync<string>("select Adi from TblTescilHareketYilTanim where Id = @Id", new { Id = masterinfo.HareketYilId });
                                string ay = await dbcontext.QueryFirstOrDefaultAsync<string>("select  case when LEN(Kod) = 1 then '0'+Kod else Kod end Kod  from TblTescilHareketAyTanim where Id = @Id", new { Id = masterinfo.HareketAyId });
                                tentity.FatMusTarih = DateTime.Parse(DateTime.Parse("01." + ay + "." + yil).ToString("dd.MM.yyyy"));
                                stopajUyeId = tentity.SicilAltId;
                            }
                            else
                            {
                                stopajUyeId = masterinfo.SicilId;
                            }

                            BBSUyeHareket stopajHareket = bBSUyeHareketGetirStopaj(masterinfo, Tipler.Stopaj, tentity.Stopaj, tentity.FatMusTarih, tentity.Id, stopajUyeId);
                            stopajHareket.SetTokenForInsert(tokenInfo);
                            tSqlExecs.Add(new TSqlExec { Command = stopajHareket.TakeInsertCommand().Replace("@IslemId", "@RIslemDetayId"), Item = stopajHareket });
                        }
                    }
                }

            }
            else throw new TelvenorException<UyeYonetimErrorCodesModel>(9001, new object[] { });


            // The list holds only inserts; nothing here writes to the database, so the caller must
            // run these commands in order for the output parameter to be set before it is used.
            return tSqlExecs;
        }
    }
}
