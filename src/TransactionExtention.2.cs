/*
 * Builds, but does not run, the list of SQL commands that save one TescilBeyannameDetay line of a
 * TescilBeyanname and keep its BBSStockHareket movements and its Stopaj BBSUyeHareket row in step
 * with it. The method only reads from the TSqlContext. Every insert, update and delete it decides
 * on is appended to a List<TSqlExec> in dependency order and handed back to the caller. If a
 * detail with the same Id already exists, it updates that detail and looks up each related
 * movement to update, insert or delete it. Otherwise it inserts the detail and fresh movements
 * whose keys are placeholders tied to the detail insert's output parameter. The product's rows in
 * TblStockBilesenTanim decide whether "G" movements are written once per component or once for the
 * product itself.
 */
using Telvenor.Data;
using Telvenor.Exceptions;
using Telvenor.Model.General;
using Alpha.Tescil.Model.Entities;
using Alpha.UyeYonetim.Model;
using Alpha.UyeYonetim.Model.ContextModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Alpha.UyeYonetim.Context
{
    public static partial class TransactionExtention
    {
        /// <summary>
        /// Extension on TSqlContext. tentity is the detail line to save and masterinfo is its
        /// header, whose TescilNo, TescilTarihi, period ids, SicilId and SatisSekliId are copied
        /// onto the rows built here. StopajTarihParametre only changes how the Stopaj row gets its
        /// member id and date, through StopajSicilIdGetir. The returned list can mix update, insert
        /// and delete commands, and its order carries meaning for whoever runs it.
        /// </summary>
        public static async Task<List<TSqlExec>> TescilBeyannameDetayKaydet<Tentity>(this TSqlContext dbcontext, Tentity tentity, TescilBeyanname masterinfo, TokenInfo tokenInfo, bool StopajTarihParametre) where Tentity : TescilBeyannameDetay
        {
            // A null header is rejected with error 9000 before any query runs, since nearly every
            // value below is read from it.
            if (masterinfo == null)
                throw new TelvenorException<UyeYonetimErrorCodesModel>(9000);

            // Collects the commands in the order they must run; nothing is written to the database
            // inside this method.
            List<TSqlExec> sqlExecs = new List<TSqlExec>();
            // Every BBSStockHareket built or searched for here uses this Tescil movement type, so
            // the lookups by IslemTipiId only find movements of that type.
            int islemTipiId = Convert.ToInt32(StokHareketTipler.Tescil);
            // Description stored on every movement: the TescilNo followed by one of two fixed
            // suffixes, the first chosen only when TescilTipId equals 4. For TescilNo 57 and any
            // other type it reads "57 NOLU TESCİLE İSTİNADEN".
            string aciklama = masterinfo.TescilTipId == 4
                ? masterinfo.TescilNo.ToString() + " NOLU DIŞ BORSA TESCİLİNE İSTİNADEN"
                : masterinfo.TescilNo.ToString() + " NOLU TESCİLE İSTİNADEN";

            // Returns the component query for a product: one row per TblStockBilesenTanimDetay
            // line of each TblStockBilesenTanim whose UstStockId is urunId and whose EtDonusum is
            // 0. An empty result means the product has no components and is moved as a whole.
            string BilesenSorgusu(long urunId) =>
                "SELECT     dbo.TblStockBilesenTanim.UstStockId, dbo.TblStockBilesenTanim.UstStockMiktar, dbo.TblStockBilesenTanimDetay.StockMiktar, dbo.TblStockBilesenTanimDetay.Tip, dbo.TblStockBilesenTanimDetay.StockId, dbo.TblStockBilesenTanimDetay.BirimId, dbo.TblStockBilesenTanim.Id\n" +
                "FROM        dbo.TblStockBilesenTanim INNER JOIN\n" +
                "                  dbo.TblStockBilesenTanimDetay ON dbo.TblStockBilesenTanim.Id = dbo.TblStockBilesenTanimDetay.BilesenId\n" +
                $"WHERE dbo.TblStockBilesenTanim.UstStockId = {urunId} AND dbo.TblStockBilesenTanim.EtDonusum = 0";

            // Chooses the member id for the Stopaj row. With the flag off it returns the header's
            // SicilId and leaves tentity alone. With it on, it returns the detail's SicilAltId and
            // also resets tentity.FatMusTarih to the first day of the header's movement month.
            // Callers read tentity.FatMusTarih only after awaiting this, so the Stopaj row gets
            // the new date.
            async Task<long?> StopajSicilIdGetir()
            {
                // Flag off: the header's member owns the Stopaj row and no date is changed.
                if (!StopajTarihParametre)
                    return masterinfo.SicilId;

                // The year is the Adi text of the header's HareketYilId row, used as it is stored.
                string yil = await dbcontext.QueryFirstOrDefaultAsync<string>("select Adi from TblTescilHareketYilTanim where Id = " + masterinfo.HareketYilId.ToString());
                // The month Kod is left-padded in SQL to two characters, so a Kod of "3" comes
                // back as "03".
                string ay = await dbcontext.QueryFirstOrDefaultAsync<string>("select  case when LEN(Kod) = 1 then '0'+Kod else Kod end Kod  from TblTescilHareketAyTanim where Id = " + masterinfo.HareketAyId.ToString());
                // Builds "01.<ay>.<yil>", for example "01.03." followed by the year text, and
                // parses it with the current culture's date order. The round trip through
                // "dd.MM.yyyy" leaves a date at midnight on the first of that month.
                tentity.FatMusTarih = DateTime.Parse(DateTime.Parse("01." + ay + "." + yil).ToString("dd.MM.yyyy"));
                // SicilAltId is returned as it is, including when it is null.
                return tentity.SicilAltId;
            }

            // Null when no detail with this Id exists; the choice between the update path and the
            // insert path below rests on this.
            TescilBeyannameDetay eskiKayit = await dbcontext.FirstAsync<TescilBeyannameDetay>(new { Id = tentity.Id });
            // Quantity written to the product's own movements, and to component movements whose
            // unit id is 9.
            double miktar = 0d;

            // Default unit of the product. ISNULL turns a missing value into 0, which the next
            // check treats as having no default unit.
            long varsayilanBirimId = await dbcontext.QueryFirstAsync<long>("select ISNULL(VarsayilanBirimId,0) as VarsayilanBirimId from TblStockMaster where Id = " + tentity.UrunId.ToString());
            // Only a product with a default unit gets its BirimId defaulted and its quantity
            // converted.
            if (varsayilanBirimId != 0)
            {
                // A detail without a unit inherits the product's default; an explicit BirimId is
                // kept.
                if (tentity.BirimId == 0)
                    tentity.BirimId = varsayilanBirimId;

                // Reads this product's conversion factor from the unit whose Kod is 'Ad' to the
                // unit whose Kod is 'Kg'.
                long? donusumDeger = await dbcontext.QueryFirstOrDefaultAsync<long?>("SELECT Deger FROM TblStockBirimDonusum WHERE  StockId = " + tentity.UrunId.ToString() + " AND BirimId = (SELECT        TOP 1 Id   FROM  TblStockBirim  WHERE Kod = 'Ad' ) AND DonusumBirimId = (SELECT TOP 1 Id    FROM  TblStockBirim   WHERE  Kod = 'Kg') ");
                // With no conversion row the value is null, whose ToString is empty, so Miktar is
                // used unchanged. Otherwise it is multiplied: Deger 25 and Miktar 4 give miktar
                // 100.
                if (string.IsNullOrEmpty(donusumDeger.ToString()))
                    miktar = tentity.Miktar;
                else
                    miktar = donusumDeger.Value * tentity.Miktar;
            }
            else
            {
                // Without a default unit no conversion is tried, and BirimId stays as given.
                miktar = tentity.Miktar;
            }

            // Stock type group of the product, or null when it has no TblStockTipGrupEslestirme
            // row. It is copied to the product-level "G" and "C" movements.
            long? stockTipGrupId = await dbcontext.QueryFirstOrDefaultAsync<long?>("select StockTipGrupId from TblStockTipGrupEslestirme where StockId = " + tentity.UrunId.ToString() + "  ");

            // Update path: the detail already exists, so each related row is looked up first and
            // then updated, inserted or deleted to match the new values.
            if (eskiKayit != null)
            {
                // Token fields are set on the entity before the update command is generated from
                // it.
                TokenExtentions.SetTokenForUpdate(tentity, tokenInfo);
                sqlExecs.Add(new TSqlExec
                {
                    Command = DatabaseCommandHelper.TakeUpdateCommand(tentity),
                    Item = tentity
                });

                // Components of the product the detail holds now, which may differ from the stored
                // one.
                IEnumerable<Bilesen> bilesenler = await dbcontext.Listele<Bilesen>(BilesenSorgusu(tentity.UrunId), null);

                // When the product changed, movements tied to the old product or to its components
                // may no longer belong to this detail.
                if (tentity.UrunId != eskiKayit.UrunId)
                {
                    // Components of the previous product, compared with the current list below.
                    IEnumerable<Bilesen> eskiBilesenler = await dbcontext.Listele<Bilesen>(BilesenSorgusu(eskiKayit.UrunId), null);
                    // The old product had no components, so a single non-component "G" movement
                    // stood in for it.
                    if (eskiBilesenler.Count() == 0)
                    {
                        // Same query as bilesenler above, run again for the current product.
                        IEnumerable<Bilesen> yeniBilesenler = await dbcontext.Listele<Bilesen>(BilesenSorgusu(tentity.UrunId), null);
                        // The old whole-product "G" movement is deleted only when the new product
                        // has components, since the component movements written below replace it.
                        // If neither product has components, that movement is kept and updated in
                        // place further down.
                        if (yeniBilesenler.Count() > 0)
                        {
                            // Finds the non-component "G" movement of this detail by detail id,
                            // header id and movement type.
                            BBSStockHareket anaHareket = await dbcontext.FirstAsync<BBSStockHareket>(new { IslemDetayId = tentity.Id, IslemTipiId = islemTipiId, Tip = "G", Bilesen = false, IslemId = tentity.BeyannameId });
                            if (anaHareket != null)
                            {
                                // Copies the found row field by field into a new object, which is
                                // tokened for deletion and carries the delete command.
                                BBSStockHareket silinecek = new BBSStockHareket
                                {
                                    Id = anaHareket.Id,
                                    IslemId = anaHareket.IslemId,
                                    IslemTipiId = anaHareket.IslemTipiId,
                                    IslemDetayId = anaHareket.IslemDetayId,
                                    BirimId = anaHareket.BirimId,
                                    Miktar = anaHareket.Miktar,
                                    Miktar2 = anaHareket.Miktar2,
                                    StockId = anaHareket.StockId,
                                    TescilTarih = anaHareket.TescilTarih,
                                    UyeId = anaHareket.UyeId,
                                    IslemNo = anaHareket.IslemNo,
                                    Aciklama = anaHareket.Aciklama,
                                    Tip = anaHareket.Tip,
                                    Bilesen = anaHareket.Bilesen,
                                    AyDonem = anaHareket.AyDonem,
                                    YilDonem = anaHareket.YilDonem,
                                    MahsulYili = anaHareket.MahsulYili,
                                    StockTipGrupId = anaHareket.StockTipGrupId
                                };
                                TokenExtentions.SetTokenForDelete(silinecek, tokenInfo);
                                sqlExecs.Add(new TSqlExec
                                {
                                    Command = DatabaseCommandHelper.TakeDeleteCommand(silinecek),
                                    Item = silinecek
                                });
                            }
                        }
                    }

                    // Deletes the "G" movement of each old component that is missing from the
                    // current component list. When the old product had no components, this loop
                    // does nothing.
                    foreach (Bilesen eskiBilesen in eskiBilesenler)
                    {
                        // Matches by StockId only, so a component shared by both products keeps
                        // its movement and is updated by the next loop.
                        if (bilesenler.Where(x => x.StockId == eskiBilesen.StockId).FirstOrDefault() != null)
                            continue;

                        // Finds that component's "G" movement under this detail; if none exists,
                        // there is nothing to delete.
                        BBSStockHareket bilesenHareket = await dbcontext.FirstAsync<BBSStockHareket>(new { IslemDetayId = tentity.Id, IslemTipiId = islemTipiId, Tip = "G", Bilesen = true, StockId = eskiBilesen.StockId, IslemId = tentity.BeyannameId });
                        if (bilesenHareket != null)
                        {
                            TokenExtentions.SetTokenForDelete(bilesenHareket, tokenInfo);
                            sqlExecs.Add(new TSqlExec
                            {
                                Command = DatabaseCommandHelper.TakeDeleteCommand(bilesenHareket),
                                Item = bilesenHareket
                            });
                        }
                    }
                }

                // Upserts one "G" component movement per current component, keyed by detail id,
                // header id, movement type and the component's StockId.
                foreach (Bilesen bilesen in bilesenler)
                {
                    BBSStockHareket bilesenHareket = await dbcontext.FirstAsync<BBSStockHareket>(new { IslemDetayId = tentity.Id, IslemTipiId = islemTipiId, Tip = "G", Bilesen = true, StockId = bilesen.StockId, IslemId = tentity.BeyannameId });
                    // Component's default unit, 0 when unset; it becomes the movement's BirimId
                    // and selects its quantity below.
                    long? bilesenBirimId = await dbcontext.QueryFirstAsync<long?>("select ISNULL(VarsayilanBirimId,0) as VarsayilanBirimId from TblStockMaster where Id = " + bilesen.StockId.ToString());
                    // Component's own stock type group, which can differ from the product's group.
                    long? bilesenTipGrupId = await dbcontext.QueryFirstOrDefaultAsync<long?>("select StockTipGrupId from TblStockTipGrupEslestirme where StockId = " + bilesen.StockId.ToString() + "  ");
                    // The header type is read again on each pass. If it is missing, error 9001
                    // aborts the whole save and no list is returned.
                    TescilTipTanim tescilTip = await dbcontext.FirstAsync<TescilTipTanim>(new { Id = masterinfo.TescilTipId });
                    if (tescilTip == null)
                        throw new TelvenorException<UyeYonetimErrorCodesModel>(9001);

                    // Miktar takes the converted miktar only when the component's unit id is 9;
                    // otherwise it takes Adet, with a null Adet giving 0. With UstTip "A" the
                    // header's SicilId goes on this "G" side; with any other UstTip the detail's
                    // SicilAltId does.
                    BBSStockHareket hareket = new BBSStockHareket
                    {
                        IslemId = tentity.BeyannameId,
                        IslemTipiId = islemTipiId,
                        IslemDetayId = tentity.Id,
                        BirimId = bilesenBirimId.HasValue ? bilesenBirimId.Value : 0L,
                        Miktar = bilesenBirimId == 9 ? miktar : tentity.Adet.GetValueOrDefault(),
                        Miktar2 = tentity.Adet.GetValueOrDefault(),
                        StockId = bilesen.StockId.Value,
                        TescilTarih = masterinfo.TescilTarihi,
                        FaturaTarih = tentity.FatMusTarih,
                        UyeId = tescilTip.UstTip == "A" ? masterinfo.SicilId : tentity.SicilAltId,
                        IslemNo = masterinfo.TescilNo.ToString(),
                        Aciklama = aciklama,
                        Tip = "G",
                        Bilesen = true,
                        AyDonem = masterinfo.HareketAyId,
                        YilDonem = masterinfo.HareketYilId,
                        MahsulYili = tentity.MahsulYili,
                        StockTipGrupId = bilesenTipGrupId
                    };

                    // An existing movement keeps its Id, so the update overwrites that row instead
                    // of adding one.
                    if (bilesenHareket != null)
                    {
                        hareket.Id = bilesenHareket.Id;
                        TokenExtentions.SetTokenForUpdate(hareket, tokenInfo);
                        // The @IslemDetayId name in the generated update text is replaced by the
                        // detail id written as a literal.
                        sqlExecs.Add(new TSqlExec
                        {
                            Command = DatabaseCommandHelper.TakeUpdateCommand(hareket).Replace("@IslemDetayId", tentity.Id.ToString()),
                            Item = hareket
                        });
                    }
                    else
                    {
                        TokenExtentions.SetTokenForInsert(hareket, tokenInfo);
                        // An insert also replaces @IslemId with the header id taken from
                        // tentity.BeyannameId.
                        sqlExecs.Add(new TSqlExec
                        {
                            Command = DatabaseCommandHelper.TakeInsertCommand(hareket).Replace("@IslemDetayId", tentity.Id.ToString()).Replace("@IslemId", tentity.BeyannameId.ToString()),
                            Item = hareket
                        });
                    }
                }

                // Product without components: one non-component "G" movement for the product
                // itself is upserted.
                if (!bilesenler.Any())
                {
                    // Looks up the product-level "G" movement of this detail, the same row the
                    // product-change branch above may have queued for deletion.
                    BBSStockHareket girisHareket = await dbcontext.FirstAsync<BBSStockHareket>(new { IslemDetayId = tentity.Id, IslemTipiId = islemTipiId, Tip = "G", Bilesen = false, IslemId = tentity.BeyannameId });
                    TescilTipTanim tescilTip = await dbcontext.FirstAsync<TescilTipTanim>(new { Id = masterinfo.TescilTipId });
                    // A missing header type is an error only when a movement already exists. When
                    // both are missing, no "G" command is added.
                    if (girisHareket != null && tescilTip == null)
                        throw new TelvenorException<UyeYonetimErrorCodesModel>(9001);

                    if (tescilTip != null)
                    {
                        // Uses the converted miktar and the product's default unit, which is 0
                        // when the product has none.
                        BBSStockHareket hareket = new BBSStockHareket
                        {
                            IslemId = tentity.BeyannameId,
                            IslemTipiId = islemTipiId,
                            IslemDetayId = tentity.Id,
                            BirimId = varsayilanBirimId,
                            Miktar = miktar,
                            Miktar2 = tentity.Adet.GetValueOrDefault(),
                            StockId = tentity.UrunId,
                            TescilTarih = masterinfo.TescilTarihi,
                            FaturaTarih = tentity.FatMusTarih,
                            UyeId = tescilTip.UstTip == "A" ? masterinfo.SicilId : tentity.SicilAltId,
                            IslemNo = masterinfo.TescilNo.ToString(),
                            Tip = "G",
                            Bilesen = false,
                            Aciklama = aciklama,
                            AyDonem = masterinfo.HareketAyId,
                            YilDonem = masterinfo.HareketYilId,
                            MahsulYili = tentity.MahsulYili,
                            StockTipGrupId = stockTipGrupId
                        };

                        if (girisHareket != null)
                        {
                            hareket.Id = girisHareket.Id;
                            TokenExtentions.SetTokenForUpdate(hareket, tokenInfo);
                            sqlExecs.Add(new TSqlExec
                            {
                                Command = DatabaseCommandHelper.TakeUpdateCommand(hareket).Replace("@IslemDetayId", tentity.Id.ToString()),
                                Item = hareket
                            });
                        }
                        else
                        {
                            TokenExtentions.SetTokenForInsert(hareket, tokenInfo);
                            sqlExecs.Add(new TSqlExec
                            {
                                Command = DatabaseCommandHelper.TakeInsertCommand(hareket).Replace("@IslemDetayId", tentity.Id.ToString()).Replace("@IslemId", tentity.BeyannameId.ToString()),
                                Item = hareket
                            });
                        }
                    }
                }

                // The "C" movement is searched without a Bilesen filter and is always kept for the
                // product itself, whether or not it has components.
                BBSStockHareket cikisHareket = await dbcontext.FirstAsync<BBSStockHareket>(new { IslemDetayId = tentity.Id, IslemTipiId = islemTipiId, Tip = "C", IslemId = tentity.BeyannameId });
                TescilTipTanim cikisTescilTip = await dbcontext.FirstAsync<TescilTipTanim>(new { Id = masterinfo.TescilTipId });
                // As with "G", a missing header type fails only when a "C" movement is already
                // stored.
                if (cikisHareket != null && cikisTescilTip == null)
                    throw new TelvenorException<UyeYonetimErrorCodesModel>(9001);

                if (cikisTescilTip != null)
                {
                    // The member is the reverse of the "G" side: UstTip "A" gives the detail's
                    // SicilAltId, and any other value gives the header's SicilId.
                    BBSStockHareket hareket = new BBSStockHareket
                    {
                        IslemId = tentity.BeyannameId,
                        IslemTipiId = islemTipiId,
                        IslemDetayId = tentity.Id,
                        BirimId = varsayilanBirimId,
                        Miktar = miktar,
                        Miktar2 = tentity.Adet.GetValueOrDefault(),
                        StockId = tentity.UrunId,
                        TescilTarih = masterinfo.TescilTarihi,
                        FaturaTarih = tentity.FatMusTarih,
                        Bilesen = false,
                        UyeId = cikisTescilTip.UstTip == "A" ? tentity.SicilAltId : masterinfo.SicilId,
                        IslemNo = masterinfo.TescilNo.ToString(),
                        Aciklama = aciklama,
                        Tip = "C",
                        AyDonem = masterinfo.HareketAyId,
                        YilDonem = masterinfo.HareketYilId,
                        MahsulYili = tentity.MahsulYili,
                        StockTipGrupId = stockTipGrupId
                    };

                    if (cikisHareket != null)
                    {
                        // Reuses the stored Id so the update targets the existing "C" row.
                        hareket.Id = cikisHareket.Id;
                        TokenExtentions.SetTokenForUpdate(hareket, tokenInfo);
                        sqlExecs.Add(new TSqlExec
                        {
                            Command = DatabaseCommandHelper.TakeUpdateCommand(hareket).Replace("@IslemDetayId", tentity.Id.ToString()),
                            Item = hareket
                        });
                    }
                    else
                    {
                        // No stored "C" row: a new one is inserted with both ids written as
                        // literals.
                        TokenExtentions.SetTokenForInsert(hareket, tokenInfo);
                        sqlExecs.Add(new TSqlExec
                        {
                            Command = DatabaseCommandHelper.TakeInsertCommand(hareket).Replace("@IslemDetayId", tentity.Id.ToString()).Replace("@IslemId", tentity.BeyannameId.ToString()),
                            Item = hareket
                        });
                    }
                }

                // Stopaj row of this detail: a BBSUyeHareket whose IslemId is the detail id, not
                // the header id.
                BBSUyeHareket uyeHareket = await dbcontext.FirstAsync<BBSUyeHareket>(new { IslemId = tentity.Id, IslemTipiId = Convert.ToInt32(Tipler.Stopaj) });
                // An existing Stopaj row is only updated here, never deleted.
                if (uyeHareket != null)
                {
                    // A sale type on the header takes precedence over the detail's
                    // SatisSekliAltId.
                    if (masterinfo.SatisSekliId.HasValue)
                    {
                        // Returns the id only when the header's sale type has TeminatStopajHesapla
                        // 0 or null.
                        IEnumerable<long?> stopajsizSatis = await dbcontext.Listele<long?>("select Id from TblTescilSatisSekli where  ISNULL(TeminatStopajHesapla,0) =0 and Id= " + masterinfo.SatisSekliId.ToString(), null);
                        // For such a sale type the amount is set to zero instead of removing the
                        // row. For example, Stopaj 120 is stored as 0, while a sale type flagged 1
                        // keeps 120.
                        double stopajTutar = stopajsizSatis.Count() != 0 ? 0d : tentity.Stopaj;
                        // Awaited before the next statement reads tentity.FatMusTarih, so with the
                        // flag on the row gets the month-start date.
                        long? sicilId = await StopajSicilIdGetir();

                        // The helper builds the row from the header, the movement type, amount,
                        // date, detail id and member.
                        BBSUyeHareket stopaj = TransactionExtention.bBSUyeHareketGetirStopaj(masterinfo, Tipler.Stopaj, stopajTutar, tentity.FatMusTarih, tentity.Id, sicilId);
                        TokenExtentions.SetTokenForUpdate(stopaj, tokenInfo);
                        // The Id is copied from the stored row so the update overwrites it.
                        stopaj.Id = uyeHareket.Id;
                        sqlExecs.Add(new TSqlExec
                        {
                            Command = DatabaseCommandHelper.TakeUpdateCommand(stopaj).Replace("@IslemId", tentity.Id.ToString()),
                            Item = stopaj
                        });
                    }
                    else if (tentity.SatisSekliAltId.HasValue)
                    {
                        // With only a detail sale type, the row is updated only when that sale
                        // type has TeminatStopajHesapla 1. Otherwise no command is added and the
                        // stored row keeps its old amount.
                        IEnumerable<long?> stopajliSatis = await dbcontext.Listele<long?>("select Id from TblTescilSatisSekli where  ISNULL(TeminatStopajHesapla,0) =1 and Id= " + tentity.SatisSekliAltId.ToString(), null);
                        if (stopajliSatis.Any())
                        {
                            long? sicilId = await StopajSicilIdGetir();

                            BBSUyeHareket stopaj = TransactionExtention.bBSUyeHareketGetirStopaj(masterinfo, Tipler.Stopaj, tentity.Stopaj, tentity.FatMusTarih, tentity.Id, sicilId);
                            TokenExtentions.SetTokenForUpdate(stopaj, tokenInfo);
                            stopaj.Id = uyeHareket.Id;
                            sqlExecs.Add(new TSqlExec
                            {
                                Command = DatabaseCommandHelper.TakeUpdateCommand(stopaj).Replace("@IslemId", tentity.Id.ToString()),
                                Item = stopaj
                            });
                        }
                    }
                }
                else
                {
                    // No Stopaj row yet: the header's sale type is used if set, else the detail's.
                    long? satisSekliId = masterinfo.SatisSekliId.HasValue ? masterinfo.SatisSekliId : tentity.SatisSekliAltId;
                    if (satisSekliId.HasValue)
                    {
                        // A row is inserted only for a sale type with TeminatStopajHesapla 1.
                        // Unlike the insert path, this branch does not check whether Stopaj is
                        // nonzero.
                        IEnumerable<long?> stopajliSatis = await dbcontext.Listele<long?>("select Id from TblTescilSatisSekli where  ISNULL(TeminatStopajHesapla,0) =1 and Id= " + satisSekliId.ToString(), null);
                        if (stopajliSatis.Any())
                        {
                            long? sicilId = await StopajSicilIdGetir();

                            BBSUyeHareket stopaj = TransactionExtention.bBSUyeHareketGetirStopaj(masterinfo, Tipler.Stopaj, tentity.Stopaj, tentity.FatMusTarih, tentity.Id, sicilId);
                            // The new Stopaj row gets the detail id through @IslemId, matching the
                            // lookup above.
                            TokenExtentions.SetTokenForInsert(stopaj, tokenInfo);
                            sqlExecs.Add(new TSqlExec
                            {
                                Command = DatabaseCommandHelper.TakeInsertCommand(stopaj).Replace("@IslemId", tentity.Id.ToString()),
                                Item = stopaj
                            });
                        }
                    }
                }
            }
            else
            {
                // Insert path: the detail is new, so nothing is looked up and every related row is
                // inserted.
                TokenExtentions.SetTokenForInsert(tentity, tokenInfo);
                // This command stays first. It fills @BeyannameId with the header Id and returns
                // the new detail id in the output parameter RIslemDetayId, which every following
                // command refers to as @RIslemDetayId.
                sqlExecs.Add(new TSqlExec
                {
                    Command = DatabaseCommandHelper.TakeInsertCommand(tentity).Replace("@BeyannameId", masterinfo.Id.ToString()),
                    Item = tentity,
                    SqlOut = new TSqlOutParams { OutParamName = "RIslemDetayId" }
                });

                // Here the header type is required up front, unlike the update path, where its
                // absence fails only when a movement already exists.
                TescilTipTanim tescilTip = await dbcontext.FirstAsync<TescilTipTanim>(new { Id = masterinfo.TescilTipId });
                if (tescilTip == null)
                    throw new TelvenorException<UyeYonetimErrorCodesModel>(9001);

                // Components decide between per-component "G" rows and a single product "G" row,
                // as in the update path.
                IEnumerable<Bilesen> bilesenler = await dbcontext.Listele<Bilesen>(BilesenSorgusu(tentity.UrunId), null);
                foreach (Bilesen bilesen in bilesenler)
                {
                    // Component's default unit, 0 when unset; a value of 9 switches Miktar to the
                    // converted miktar.
                    long? bilesenBirimId = await dbcontext.QueryFirstAsync<long?>("select ISNULL(VarsayilanBirimId,0) as VarsayilanBirimId from TblStockMaster where Id = " + bilesen.StockId.ToString());
                    long? bilesenTipGrupId = await dbcontext.QueryFirstOrDefaultAsync<long?>("select StockTipGrupId from TblStockTipGrupEslestirme where StockId = " + bilesen.StockId.ToString() + "  ");

                    // Same values as the component movement in the update path; the ids set on the
                    // object are overridden by the placeholders in the command text.
                    BBSStockHareket bilesenHareket = new BBSStockHareket
                    {
                        IslemId = tentity.BeyannameId,
                        IslemTipiId = islemTipiId,
                        IslemDetayId = tentity.Id,
                        BirimId = bilesenBirimId.HasValue ? bilesenBirimId.Value : 0L,
                        Miktar = bilesenBirimId == 9 ? miktar : tentity.Adet.GetValueOrDefault(),
                        Miktar2 = tentity.Adet.GetValueOrDefault(),
                        StockId = bilesen.StockId.Value,
                        TescilTarih = masterinfo.TescilTarihi,
                        FaturaTarih = tentity.FatMusTarih,
                        UyeId = tescilTip.UstTip == "A" ? masterinfo.SicilId : tentity.SicilAltId,
                        IslemNo = masterinfo.TescilNo.ToString(),
                        Aciklama = aciklama,
                        Tip = "G",
                        Bilesen = true,
                        AyDonem = masterinfo.HareketAyId,
                        YilDonem = masterinfo.HareketYilId,
                        MahsulYili = tentity.MahsulYili,
                        StockTipGrupId = bilesenTipGrupId
                    };
                    TokenExtentions.SetTokenForInsert(bilesenHareket, tokenInfo);
                    // @IslemDetayId becomes @RIslemDetayId, the new detail id, and @IslemId
                    // becomes the placeholder @RMasterId instead of a literal header id.
                    sqlExecs.Add(new TSqlExec
                    {
                        Command = DatabaseCommandHelper.TakeInsertCommand(bilesenHareket).Replace("@IslemDetayId", "@RIslemDetayId").Replace("@IslemId", "@RMasterId"),
                        Item = bilesenHareket
                    });
                }

                // Without components, one product-level "G" movement is inserted.
                if (!bilesenler.Any())
                {
                    // Bilesen is not assigned here and keeps its default value.
                    BBSStockHareket girisHareket = new BBSStockHareket
                    {
                        IslemId = tentity.BeyannameId,
                        IslemTipiId = islemTipiId,
                        IslemDetayId = tentity.Id,
                        BirimId = varsayilanBirimId,
                        Miktar = miktar,
                        Miktar2 = tentity.Adet.GetValueOrDefault(),
                        StockId = tentity.UrunId,
                        TescilTarih = masterinfo.TescilTarihi,
                        FaturaTarih = tentity.FatMusTarih,
                        UyeId = tescilTip.UstTip == "A" ? masterinfo.SicilId : tentity.SicilAltId,
                        IslemNo = masterinfo.TescilNo.ToString(),
                        Aciklama = aciklama,
                        Tip = "G",
                        AyDonem = masterinfo.HareketAyId,
                        YilDonem = masterinfo.HareketYilId,
                        MahsulYili = tentity.MahsulYili,
                        StockTipGrupId = stockTipGrupId
                    };
                    TokenExtentions.SetTokenForInsert(girisHareket, tokenInfo);
                    sqlExecs.Add(new TSqlExec
                    {
                        Command = DatabaseCommandHelper.TakeInsertCommand(girisHareket).Replace("@IslemDetayId", "@RIslemDetayId").Replace("@IslemId", "@RMasterId"),
                        Item = girisHareket
                    });
                }

                // A "C" movement is always inserted for the product, with the member reversed from
                // the "G" side.
                BBSStockHareket cikisHareket = new BBSStockHareket
                {
                    IslemId = tentity.BeyannameId,
                    IslemTipiId = islemTipiId,
                    IslemDetayId = tentity.Id,
                    BirimId = varsayilanBirimId,
                    Miktar = miktar,
                    Miktar2 = tentity.Adet.GetValueOrDefault(),
                    StockId = tentity.UrunId,
                    TescilTarih = masterinfo.TescilTarihi,
                    FaturaTarih = tentity.FatMusTarih,
                    UyeId = tescilTip.UstTip == "A" ? tentity.SicilAltId : masterinfo.SicilId,
                    IslemNo = masterinfo.TescilNo.ToString(),
                    Aciklama = aciklama,
                    Tip = "C",
                    AyDonem = masterinfo.HareketAyId,
                    YilDonem = masterinfo.HareketYilId,
                    MahsulYili = tentity.MahsulYili,
                    StockTipGrupId = stockTipGrupId
                };
                TokenExtentions.SetTokenForInsert(cikisHareket, tokenInfo);
                sqlExecs.Add(new TSqlExec
                {
                    Command = DatabaseCommandHelper.TakeInsertCommand(cikisHareket).Replace("@IslemDetayId", "@RIslemDetayId").Replace("@IslemId", "@RMasterId"),
                    Item = cikisHareket
                });

                // A Stopaj row is inserted only for a nonzero Stopaj and a header sale type with
                // TeminatStopajHesapla 1. The detail's SatisSekliAltId is not consulted on this
                // path.
                if (tentity.Stopaj != 0d && masterinfo.SatisSekliId.HasValue)
                {
                    IEnumerable<long?> stopajliSatis = await dbcontext.Listele<long?>("select Id from TblTescilSatisSekli where  ISNULL(TeminatStopajHesapla,0) =1 and Id= " + masterinfo.SatisSekliId.ToString(), null);
                    if (stopajliSatis.Any())
                    {
                        // Awaited first so that, with the flag on, the FatMusTarih passed next is
                        // already the month-start date.
                        long? sicilId = await StopajSicilIdGetir();

                        BBSUyeHareket stopaj = TransactionExtention.bBSUyeHareketGetirStopaj(masterinfo, Tipler.Stopaj, tentity.Stopaj, tentity.FatMusTarih, tentity.Id, sicilId);
                        TokenExtentions.SetTokenForInsert(stopaj, tokenInfo);
                        // The Stopaj row's IslemId points to the new detail through
                        // @RIslemDetayId, matching the lookup by detail id in the update path.
                        sqlExecs.Add(new TSqlExec
                        {
                            Command = DatabaseCommandHelper.TakeInsertCommand(stopaj).Replace("@IslemId", "@RIslemDetayId"),
                            Item = stopaj
                        });
                    }
                }
            }

            // The list always begins with the detail's own update or insert, followed by its
            // movements and then any Stopaj command.
            return sqlExecs;
        }
    }
}
