/*
 * Creates, shortens and deletes dues accrual rows in TblUyeAidatTahakkuk for a chosen set of
 * members, either all members or the ids in SicilNoList. Each method loads the members, then the
 * grade, fee and type/date tables, and walks the members one by one. For each member it finds a
 * fee, checks whether a row for that year and type is already stored, numbers new rows on from the
 * highest stored TahakkukNo, and collects the SQL statements that UyeAidatOlustur,
 * UyeAidatGuncelle or UyeAidatSil return. InsertTSqlExec and ParcaliInsertTSqlExec run those
 * statements and return message lines; the other methods return the statements for the caller to
 * run. The installment methods split the year at June and prorate the fee by month, and they write
 * the chosen installment type into model.TahakkukTipId, so the DTO changes during the call.
 */
using Telvenor.Data;
using Telvenor.Exceptions;
using Telvenor.Model.General;
using Alpha.UyeAidat.Model.Entities;
using Alpha.UyeAidat.Model.ViewModel;
using Alpha.UyeYonetim.Model.Entities;
using Dapper;
using Microsoft.EntityFrameworkCore;

namespace Alpha.UyeYonetim.Context
{
    /// <summary>
    /// Static extension methods on TahakkukTopluOlusturDto. Every method passes the caller's
    /// TokenInfo and TSqlContext to the per-record helpers, and holds no state between calls.
    /// </summary>
    public static class TransactionTSqlExecExtention2
    {

        /// <summary>
        /// Creates one accrual per member and type/date row, skips pairs already stored for
        /// model.Yil, and runs all collected statements in one ExecuteAsync call at the end. The
        /// result is the list of per-member message lines.
        /// </summary>
        public static async Task<List<string>> InsertTSqlExec(this TahakkukTopluOlusturDto model, TokenInfo tokenInfo,
            TSqlContext dbcontext)
        {
            List<UyeUyeTanim> uyeList = new List<UyeUyeTanim>();

            // When TumUyeler is false, members are read by the ids in SicilNoList. SicilNoList
            // must then be non-null, because Select on null throws.
            if (model.TumUyeler)
            {
                uyeList = (await dbcontext.Listele<UyeUyeTanim>(new
                {
                    pagenumber = 1,
                    pagesize = 1
                })).ToList();
            }
            else
            {
                var uyeIdList = model.SicilNoList.Select(s => s.Id).ToList();
                uyeList = (await dbcontext.QueryAsync<UyeUyeTanim>(
                    "select * from TblUyeUyeTanim where Id in @uyeIdList", new { uyeIdList })).ToList();
            }

            List<VwUyeAidatTahakkukTipTarih> tahakkukTipTarihList =
                new List<VwUyeAidatTahakkukTipTarih>();

            // A given TahakkukTarihi builds one row by hand: the model's type id, or 0 when it has
            // none, and no TahakkukTip text, so no type text is added to messages. Without a date,
            // the rows come from the view for the ids in TahakkukTipList, which must then be
            // non-null.
            if (model.TahakkukTarihi.HasValue)
            {
                tahakkukTipTarihList.Add(new VwUyeAidatTahakkukTipTarih()
                {
                    SonOdemeTarih = model.TahakkukTarihi.Value,
                    TahakkukTipId = model.TahakkukTipId.GetValueOrDefault(),
                });
            }
            else
            {
                var tahakkukTipIdList = model.TahakkukTipList.Select(s => s.Id).ToList();
                tahakkukTipTarihList = (await dbcontext.QueryAsync<VwUyeAidatTahakkukTipTarih>(
                    "select * from VwUyeAidatTahakkukTipTarih where TahakkukTipId in @tahakkukTipIdList",
                    new { tahakkukTipIdList })).ToList();
            }
            // TahakkukNo is text, so ordering descending gives the numeric maximum only while all
            // stored numbers share the same zero-padded eight-digit width. The number is read
            // once, before the loop, and each accrual built in this call takes the next one.
            string tahakkukNo = await dbcontext.QueryFirstOrDefaultAsync<string>("select TahakkukNo from TblUyeAidatTahakkuk order by TahakkukNo desc");
            // Example: a stored maximum of "00000099" parses to 99 and becomes "00000100". An
            // empty table gives null, and TryParse fails on null and on non-numeric text alike, so
            // numbering then starts at "00000001".
            int tahakkukNoInt = 0;

            if (Int32.TryParse(tahakkukNo, out tahakkukNoInt))
            {
                tahakkukNoInt += 1;
                tahakkukNo = tahakkukNoInt.ToString().PadLeft(8, '0');
            }
            else
            {
                tahakkukNo = "00000001";
            }

            // Both lookup tables are read once and then searched in memory for each member, so one
            // call makes no further queries for grades or fees.
            var dereceUcretList = await dbcontext.Listele<UyeAidatDereceUcret>(null);
            var dereceList = await dbcontext.Listele<UyeDereceTanim>(null);
            List<TSqlExec> sqlExec = new List<TSqlExec>();
            List<string> mesajList = new List<string>();

            // Each member starts its own message with registration number and title. Later steps
            // append to that string, and lines are added to mesajList as the work goes on.
            foreach (var item in uyeList)
            {

                string mesaj = item.UyeSicilNo + " - " + item.FirmaUnvani + " ";
                var derece = dereceList.FirstOrDefault(f => f.Id == item.DereceId);

                // A member with no matching grade is still processed; only the message records it.
                // The fee lookup below then matches on the same DereceId.
                if (derece == null)
                    mesaj += " Tanımlı Derece Bulunamadı";
                else
                    mesaj += " Derece : " + derece.Adi;


                UyeAidatDereceUcret ucret = new UyeAidatDereceUcret();

                // A manual TahakkukTutari replaces the grade fee with one amount for every member
                // and every type row. A fresh fee object is made for each member, so nothing is
                // shared.
                if (model.TahakkukTutari.HasValue)
                {
                    ucret.Ucret = model.TahakkukTutari.Value;
                }
                else
                {
                    // The fee is matched on the model's single TahakkukTipId, not on the loop's
                    // type rows. The same amount is therefore used for every row in
                    // tahakkukTipTarihList.
                    ucret = dereceUcretList.FirstOrDefault(
                        f => f.DereceId == item.DereceId && f.TahakkukTipId == model.TahakkukTipId);

                    // With no fee the type loop is skipped, and this member's line carries the
                    // missing-fee message.
                    if (ucret == null)
                        mesajList.Add(mesaj += " Tanımlı Ücret Bulunamadı");
                }

                if (ucret != null)
                {
                    mesaj += $" Ücret : {ucret.Ucret} ";

                    // Each type/date row can produce one accrual for this member. With a manual
                    // date there is exactly one row.
                    foreach (var tahakkukTipTarih in tahakkukTipTarihList)
                    {
                        if (!String.IsNullOrEmpty(tahakkukTipTarih.TahakkukTip))
                            mesaj += " TahakkukTip : " + tahakkukTipTarih.TahakkukTip + " ";

                        // ISNULL maps a stored null type to 0. A row stored with no type therefore
                        // matches the 0 that a manual date without TahakkukTipId sends, and such
                        // an accrual is not created twice.
                        var uyeAidatTahakkuk = await dbcontext.QueryFirstOrDefaultAsync<UyeAidatTahakkuk>(
                            "select * from TblUyeAidatTahakkuk where SicilId = @SicilId and Yil = @Yil and ISNULL(TahakkukTipId, 0) = @TahakkukTipId",
                            new { SicilId = item.Id, model.Yil, TahakkukTipId = tahakkukTipTarih.TahakkukTipId });


                        if (uyeAidatTahakkuk != null)
                            mesaj += " Zaten Eklenmiştir.";
                        else
                        {
                            mesaj += " Eklendi.";

                            // Type id 0 is stored as null, which fits the ISNULL check above.
                            // TahakkukTarihi takes the row's due date, and TahakkukTur is set to 1
                            // for every row this method creates.
                            var modelItem = new UyeAidatTahakkuk()
                            {
                                TahakkukNo = tahakkukNo,
                                TahakkukTutari = ucret.Ucret,
                                TahakkukTarihi = tahakkukTipTarih.SonOdemeTarih,
                                SicilId = item.Id,
                                TahakkukTipId = tahakkukTipTarih.TahakkukTipId != 0 ? tahakkukTipTarih.TahakkukTipId : null,
                                TahakkukTur = 1
                            };

                            if (!String.IsNullOrEmpty(model.TahakkukAciklama))
                                modelItem.TahakkukAciklama = model.TahakkukAciklama;

                            modelItem.Yil = model.Yil;

                            // The statements UyeAidatOlustur returns are collected, not run here.
                            // They run only in the one ExecuteAsync call after all members.
                            var kayit = await modelItem.UyeAidatOlustur(tokenInfo, dbcontext);
                            sqlExec.AddRange(kayit);
                            // The number moves on only when a row was queued. Example: after
                            // "00000100" the next new row gets "00000101", and skipped duplicates
                            // use no number.
                            tahakkukNo = (Int32.Parse(tahakkukNo) + 1).ToString().PadLeft(8, '0');
                        }
                        // The message string is not reset between type rows. Each added line
                        // therefore repeats the text of the member's earlier rows and adds the new
                        // part.
                        mesajList.Add(mesaj);

                    }
                }
            }
            // Nothing collected is run until every member has been processed. An exception earlier
            // in the loop leaves this batch unrun.
            await dbcontext.ExecuteAsync(sqlExec, false);
            return mesajList;
        }

        /// <summary>
        /// Builds the same statements as InsertTSqlExec by the same steps, including numbering from
        /// one read of the maximum TahakkukNo, but runs nothing. The caller must run the returned
        /// list.
        /// </summary>
        public static async Task<List<TSqlExec>> InsertTSqlExecReturnSql(this TahakkukTopluOlusturDto model, TokenInfo tokenInfo,
    TSqlContext dbcontext)
        {
            List<UyeUyeTanim> uyeList = new List<UyeUyeTanim>();

            // Member selection works as in InsertTSqlExec. SicilNoList must be non-null when
            // TumUyeler is false.
            if (model.TumUyeler)
            {
                uyeList = (await dbcontext.Listele<UyeUyeTanim>(new
                {
                    pagenumber = 1,
                    pagesize = 1
                })).ToList();
            }
            else
            {
                var uyeIdList = model.SicilNoList.Select(s => s.Id).ToList();
                uyeList = (await dbcontext.QueryAsync<UyeUyeTanim>(
                    "select * from TblUyeUyeTanim where Id in @uyeIdList", new { uyeIdList })).ToList();
            }

            List<VwUyeAidatTahakkukTipTarih> tahakkukTipTarihList =
                new List<VwUyeAidatTahakkukTipTarih>();

            // One hand-built row for a given date, otherwise the view rows for TahakkukTipList, as
            // in InsertTSqlExec.
            if (model.TahakkukTarihi.HasValue)
            {
                tahakkukTipTarihList.Add(new VwUyeAidatTahakkukTipTarih()
                {
                    SonOdemeTarih = model.TahakkukTarihi.Value,
                    TahakkukTipId = model.TahakkukTipId.GetValueOrDefault(),
                });
            }
            else
            {
                var tahakkukTipIdList = model.TahakkukTipList.Select(s => s.Id).ToList();
                tahakkukTipTarihList = (await dbcontext.QueryAsync<VwUyeAidatTahakkukTipTarih>(
                    "select * from VwUyeAidatTahakkukTipTarih where TahakkukTipId in @tahakkukTipIdList",
                    new { tahakkukTipIdList })).ToList();
            }
            string tahakkukNo = await dbcontext.QueryFirstOrDefaultAsync<string>("select TahakkukNo from TblUyeAidatTahakkuk order by TahakkukNo desc");
            int tahakkukNoInt = 0;

            // Example: a stored "00000041" gives "00000042" for the first new row. An empty table
            // or unparsable text starts at "00000001".
            if (Int32.TryParse(tahakkukNo, out tahakkukNoInt))
            {
                tahakkukNoInt += 1;
                tahakkukNo = tahakkukNoInt.ToString().PadLeft(8, '0');
            }
            else
            {
                tahakkukNo = "00000001";
            }

            // Grade and fee tables are loaded once and searched in memory for each member.
            var dereceUcretList = await dbcontext.Listele<UyeAidatDereceUcret>(null);
            var dereceList = await dbcontext.Listele<UyeDereceTanim>(null);
            List<TSqlExec> sqlExec = new List<TSqlExec>();
            List<string> mesajList = new List<string>();

            foreach (var item in uyeList)
            {

                string mesaj = item.UyeSicilNo + " - " + item.FirmaUnvani + " ";
                var derece = dereceList.FirstOrDefault(f => f.Id == item.DereceId);

                if (derece == null)
                    mesaj += " Tanımlı Derece Bulunamadı";
                else
                    mesaj += " Derece : " + derece.Adi;


                UyeAidatDereceUcret ucret = new UyeAidatDereceUcret();

                // A manual amount applies to every member. Otherwise the fee is matched on
                // DereceId and the model's TahakkukTipId.
                if (model.TahakkukTutari.HasValue)
                {
                    ucret.Ucret = model.TahakkukTutari.Value;
                }
                else
                {
                    ucret = dereceUcretList.FirstOrDefault(
                        f => f.DereceId == item.DereceId && f.TahakkukTipId == model.TahakkukTipId);

                    if (ucret == null)
                        mesaj += " Tanımlı Ücret Bulunamadı";
                }

                if (ucret != null)
                {
                    mesaj += $" Ücret : {ucret.Ucret} ";

                    // Same loop over type/date rows and the same ISNULL duplicate check as in
                    // InsertTSqlExec.
                    foreach (var tahakkukTipTarih in tahakkukTipTarihList)
                    {
                        if (!String.IsNullOrEmpty(tahakkukTipTarih.TahakkukTip))
                            mesaj += " TahakkukTip : " + tahakkukTipTarih.TahakkukTip + " ";

                        var uyeAidatTahakkuk = await dbcontext.QueryFirstOrDefaultAsync<UyeAidatTahakkuk>(
                            "select * from TblUyeAidatTahakkuk where SicilId = @SicilId and Yil = @Yil and ISNULL(TahakkukTipId, 0) = @TahakkukTipId",
                            new { SicilId = item.Id, model.Yil, TahakkukTipId = tahakkukTipTarih.TahakkukTipId });


                        if (uyeAidatTahakkuk != null)
                            mesaj += " Zaten Eklenmiştir.";
                        else
                        {
                            mesaj += " Eklendi.";

                            // A zero type id is stored as null, and TahakkukTur is 1.
                            var modelItem = new UyeAidatTahakkuk()
                            {
                                TahakkukNo = tahakkukNo,
                                TahakkukTutari = ucret.Ucret,
                                TahakkukTarihi = tahakkukTipTarih.SonOdemeTarih,
                                SicilId = item.Id,
                                TahakkukTipId = tahakkukTipTarih.TahakkukTipId != 0 ? tahakkukTipTarih.TahakkukTipId : null,
                                TahakkukTur = 1
                            };

                            if (!String.IsNullOrEmpty(model.TahakkukAciklama))
                                modelItem.TahakkukAciklama = model.TahakkukAciklama;

                            modelItem.Yil = model.Yil;

                            var kayit = await modelItem.UyeAidatOlustur(tokenInfo, dbcontext);
                            sqlExec.AddRange(kayit);
                            // The numbers run on in memory because nothing queued here has been
                            // stored yet. Two new rows after stored "00000041" get "00000042" and
                            // "00000043".
                            tahakkukNo = (Int32.Parse(tahakkukNo) + 1).ToString().PadLeft(8, '0');
                        }
                        mesajList.Add(mesaj);

                    }
                }
            }

            // The statements are returned unrun, in member order and then type-row order.
            return sqlExec;
        }

        /// <summary>
        /// Creates installment accruals (Taksit1 and/or Taksit2) for each member, prorated from
        /// TahakkukTarihi. Each accrual's statements run at once, before the next one is numbered.
        /// The result is the list of message lines.
        /// </summary>
        public static async Task<List<string>> ParcaliInsertTSqlExec(this TahakkukTopluOlusturDto model, TokenInfo tokenInfo,
            TSqlContext dbcontext)
        {
            List<UyeUyeTanim> uyeList = new List<UyeUyeTanim>();

            if (model.TumUyeler)
            {
                uyeList = (await dbcontext.Listele<UyeUyeTanim>(new
                {
                    pagenumber = 1,
                    pagesize = 1
                })).ToList();
            }
            else
            {
                var uyeIdList = model.SicilNoList.Select(s => s.Id).ToList();
                uyeList = (await dbcontext.QueryAsync<UyeUyeTanim>(
                    "select * from TblUyeUyeTanim where Id in @uyeIdList", new { uyeIdList })).ToList();
            }

            // Due dates for all years are loaded and sorted newest first. FirstOrDefault on a type
            // id then picks that type's latest due date.
            var tahakkukTipTarihList = (await dbcontext.Listele<UyeAidatTahakkukTipTarih>(null)).OrderByDescending(x => x.SonOdemeTarih);
            var tahakkukTipList = await dbcontext.Listele<UyeAidatTahakkukTip>(null);
            var dereceUcretList = await dbcontext.Listele<UyeAidatDereceUcret>(null);
            var dereceList = await dbcontext.Listele<UyeDereceTanim>(null);

            List<string> mesajList = new List<string>();

            foreach (var item in uyeList)
            {
                string mesaj = item.UyeSicilNo + " - " + item.FirmaUnvani + " ";
                var derece = dereceList.FirstOrDefault(f => f.Id == item.DereceId);

                if (derece == null)
                    mesaj += " Tanımlı Derece Bulunamadı";
                else
                    mesaj += " Derece : " + derece.Adi;


                UyeAidatDereceUcret ucret = new UyeAidatDereceUcret();

                if (model.TahakkukTutari.HasValue)
                {
                    ucret.Ucret = model.TahakkukTutari.Value;
                }
                else
                {
                    // This lookup ignores the type and only decides whether the member is
                    // processed at all. The installment fee is looked up again on each pass.
                    // With no fee, this member's line carries the missing-fee message.
                    ucret = dereceUcretList.FirstOrDefault(f => f.DereceId == item.DereceId);

                    if (ucret == null)
                        mesajList.Add(mesaj += " Tanımlı Ücret Bulunamadı");
                }

                if (ucret != null)
                {
                    bool birinciTaksit = false;
                    // TahakkukTarihi must have a value here; reading Value on an empty nullable
                    // throws. Months 1 to 6 count as the first half of the year.
                    if (model.TahakkukTarihi.Value.Month <= 6)
                        birinciTaksit = true;

                    // Example: a date in April gives two passes, Taksit1 and then Taksit2. A date
                    // in August gives one pass, which takes the Taksit2 branch because
                    // birinciTaksit is false.
                    int dongu = birinciTaksit ? 2 : 1;
                    for (int i = 0; i < dongu; i++)
                    {

                        // A new statement list on each pass, because each list runs on its own at
                        // the end of the pass.
                        List<TSqlExec> sqlExec = new List<TSqlExec>();
                        var sonOdemeTarih = new DateTime?();
                        if (i == 0 && birinciTaksit == true)
                        {
                            // Takes the first type whose Aciklama contains "Taksit1". Without one,
                            // FirstOrDefault gives null and reading Id throws. Its id is written
                            // into model.TahakkukTipId, which the duplicate check and the new row
                            // read later.
                            var birinciTaksitId = tahakkukTipList.FirstOrDefault(x => x.Aciklama.Contains("Taksit1"));
                            model.TahakkukTipId = birinciTaksitId.Id;
                            var tarih = tahakkukTipTarihList.FirstOrDefault(x => x.TahakkukTipId == birinciTaksitId.Id);

                            // With no due date stored for the type, sonOdemeTarih stays null and
                            // the accrual's TahakkukTarihi is null.
                            if (tarih != null)
                                sonOdemeTarih = tarih.SonOdemeTarih;

                            // The installment's own fee replaces the earlier gate fee. Without
                            // one, this pass adds only the message.
                            ucret = dereceUcretList.FirstOrDefault(f => f.DereceId == item.DereceId
                            && f.TahakkukTipId == birinciTaksitId.Id);

                            if (ucret == null)
                                mesaj += " 1.Taksit İçin Tanımlı Ücret Bulunamadı";
                        }
                        else
                        {
                            // The Taksit2 branch runs on the second pass of a first-half date and
                            // on the only pass of a second-half date. It fails in the same way if
                            // no matching type exists.
                            var ikinciTaksitId = tahakkukTipList.FirstOrDefault(x => x.Aciklama.Contains("Taksit2"));
                            model.TahakkukTipId = ikinciTaksitId.Id;
                            var tarih = tahakkukTipTarihList.FirstOrDefault(x
                                        => x.TahakkukTipId == ikinciTaksitId.Id);

                            if (tarih != null)
                                sonOdemeTarih = tarih.SonOdemeTarih;


                            // The fee is again matched on grade and this installment type. A
                            // manual TahakkukTutari is replaced here as well.
                            ucret = dereceUcretList.FirstOrDefault(f => f.DereceId == item.DereceId
                            && f.TahakkukTipId == ikinciTaksitId.Id);

                            if (ucret == null)
                                mesaj += " 2.Taksit İçin Tanımlı Ücret Bulunamadı";
                        }
                        if (ucret != null)
                        {
                            // The amount is prorated on a copy, so the shared fee stays whole for
                            // the next member.
                            ucret = new UyeAidatDereceUcret { Ucret = ucret.Ucret };
                            // Example with fee 1200 and date 10 March: monthly 200, and 6 − 3 = 3
                            // months give 600. The daily share is 200 / 30 ≈ 6.67, and 30 − 10 = 20
                            // days give ≈ 133.33. Amount: 733.33.
                            if (birinciTaksit == true && model.TahakkukTarihi.Value.Month <= 6 && i == 0)
                            {
                                double aylikUcret = ucret.Ucret / 6;
                                int kacAy = 6 - model.TahakkukTarihi.Value.Month;
                                double araAyUcret = kacAy * aylikUcret;
                                double gunclukUcret = aylikUcret / 30;
                                // Day 30 gives 0 extra days. Day 31 gives −1, which the next line
                                // turns into 1 day; only day 31 can go below zero.
                                int kacGunVar = 30 - model.TahakkukTarihi.Value.Day;
                                if (kacGunVar < 0) kacGunVar = 1;

                                double buAykiGunlukUcret = kacGunVar * gunclukUcret;

                                ucret.Ucret = araAyUcret + buAykiGunlukUcret;


                            }
                            else
                            {
                                // On Taksit2 of a first-half date the full six months are charged.
                                // Example: fee 1200 gives 200 × 6 = 1200, the whole fee.
                                double aylikUcret = ucret.Ucret / 6;
                                int kacAy = 6;
                                if (model.TahakkukTarihi.Value.Month <= 6)
                                {
                                    double araAyUcret = kacAy * aylikUcret;
                                    ucret.Ucret = araAyUcret;
                                }
                                else
                                {
                                    // Second-half example with fee 1200 and date 10 September: 12
                                    // − 9 = 3 months give 600. The daily share is ≈ 6.67, and 20
                                    // days give ≈ 133.33. Amount: 733.33.
                                    kacAy = 12 - model.TahakkukTarihi.Value.Month;
                                    double araAyUcret = kacAy * aylikUcret;
                                    double gunclukUcret = aylikUcret / 30;
                                    int kacGunVar = 30 - model.TahakkukTarihi.Value.Day;
                                    if (kacGunVar < 0) kacGunVar = 1;
                                    double buAykiGunlukUcret = kacGunVar * gunclukUcret;
                                    ucret.Ucret = araAyUcret + buAykiGunlukUcret;
                                }
                            }

                            // Math.Round sends midpoints to the even digit by default. The rounded
                            // value is written back into this member's copy of the fee.
                            ucret.Ucret = Math.Round(ucret.Ucret,2);
                            mesaj += $" Ücret : {ucret.Ucret} ";

                            // This check matches TahakkukTipId exactly, with no ISNULL. A stored
                            // row with a null type never counts as a duplicate here.
                            var uyeAidatTahakkuk = await dbcontext.QueryFirstOrDefaultAsync<UyeAidatTahakkuk>(
                                "select * from TblUyeAidatTahakkuk where SicilId = @SicilId and Yil = @Yil and TahakkukTipId = @TahakkukTipId",
                                new { SicilId = item.Id, model.Yil, model.TahakkukTipId });


                            if (uyeAidatTahakkuk != null)
                                mesaj += " Zaten Eklenmiştir.";
                            else
                            {
                                // The maximum is read again for each new accrual. The previous
                                // pass ran its statements before this read, so the new maximum can
                                // already include it.
                                string tahakkukNo = await dbcontext.QueryFirstOrDefaultAsync<string>("select TahakkukNo from TblUyeAidatTahakkuk order by TahakkukNo desc");


                                if (Int32.TryParse(tahakkukNo, out int tahakkukNoInt))
                                {
                                    tahakkukNoInt += 1;
                                    tahakkukNo = tahakkukNoInt.ToString().PadLeft(8, '0');
                                }
                                else
                                {
                                    tahakkukNo = "00000001";
                                }
                                mesaj += " Eklendi.";

                                var modelItem = new UyeAidatTahakkuk()
                                {
                                    TahakkukNo = tahakkukNo,
                                    TahakkukTutari = ucret.Ucret,
                                    TahakkukTarihi = sonOdemeTarih,
                                    SicilId = item.Id,
                                    TahakkukTipId = model.TahakkukTipId == 0 ? null : model.TahakkukTipId,
                                    TahakkukTur = 1
                                };


                                if (!String.IsNullOrEmpty(model.TahakkukAciklama))
                                    modelItem.TahakkukAciklama = model.TahakkukAciklama;

                                modelItem.Yil = model.Yil;

                                var kayit = await modelItem.UyeAidatOlustur(tokenInfo, dbcontext);

                                sqlExec.AddRange(kayit);

                                // Runs this single accrual's statements right away, so stored rows
                                // may already exist before later members are processed.
                                await dbcontext.ExecuteAsync(sqlExec, false);
                            }
                        }

                        // A line is added on every pass, including passes with no fee or with a
                        // duplicate. The message keeps growing for the same member.
                        mesajList.Add(mesaj);

                    }

                }
            }

            // Returns only messages; the accruals were written pass by pass above.
            return mesajList;
        }

        /// <summary>
        /// Like AskidanFaaleDonusTSqlExec, but it charges whole months counted from and including
        /// the month of TahakkukTarihi, with no day share. It returns the queued statements unrun.
        /// </summary>
        public static async Task<List<TSqlExec>> AskidanFaaleDonusTSqlExecIzmir(this TahakkukTopluOlusturDto model, TokenInfo tokenInfo, TSqlContext dbcontext)
        {
            List<TSqlExec> sqlExec = new List<TSqlExec>();
            // Accruals built in this call are not stored yet, so each new one counts on from them.
            int yeniTahakkukSayisi = 0;
            List<UyeUyeTanim> uyeList = new List<UyeUyeTanim>();

            if (model.TumUyeler)
            {
                uyeList = (await dbcontext.Listele<UyeUyeTanim>(new
                {
                    pagenumber = 1,
                    pagesize = 1
                })).ToList();
            }
            else
            {
                var uyeIdList = model.SicilNoList.Select(s => s.Id).ToList();
                uyeList = (await dbcontext.QueryAsync<UyeUyeTanim>(
                    "select * from TblUyeUyeTanim where Id in @uyeIdList", new { uyeIdList })).ToList();
            }

            // The year of TahakkukTarihi is passed to Listele as the id argument, so
            // TahakkukTarihi must have a value. Sorting newest first makes FirstOrDefault pick the
            // latest due date for a type.
            var tahakkukTipTarihList = (await dbcontext.Listele<UyeAidatTahakkukTipTarih>(new
            {
                id = model.TahakkukTarihi.Value.Year
            })).OrderByDescending(x => x.SonOdemeTarih);
            var tahakkukTipList = await dbcontext.Listele<UyeAidatTahakkukTip>(null);
            var dereceUcretList = await dbcontext.Listele<UyeAidatDereceUcret>(null);
            var dereceList = await dbcontext.Listele<UyeDereceTanim>(null);
            List<string> mesajList = new List<string>();

            foreach (var item in uyeList)
            {
                string mesaj = item.UyeSicilNo + " - " + item.FirmaUnvani + " ";
                var derece = dereceList.FirstOrDefault(f => f.Id == item.DereceId);

                if (derece == null)
                    mesaj += " Tanımlı Derece Bulunamadı";
                else
                    mesaj += " Derece : " + derece.Adi;


                UyeAidatDereceUcret ucret = new UyeAidatDereceUcret();

                if (model.TahakkukTutari.HasValue)
                {
                    ucret.Ucret = model.TahakkukTutari.Value;
                }
                else
                {
                    // This lookup ignores the type and only decides whether the member is
                    // processed at all. Each installment pass looks up its own fee.
                    ucret = dereceUcretList.FirstOrDefault(f => f.DereceId == item.DereceId);

                    if (ucret == null)
                        mesaj += " Tanımlı Ücret Bulunamadı";
                }

                if (ucret != null)
                {
                    bool birinciTaksit = false;
                    if (model.TahakkukTarihi.Value.Month <= 6)
                        birinciTaksit = true;

                    // Example: a date in May gives two passes, Taksit1 and Taksit2; a date in
                    // October gives one pass, which takes the Taksit2 branch.
                    int dongu = birinciTaksit ? 2 : 1;
                    for (int i = 0; i < dongu; i++)
                    {
                        // Holds the matched type's Aciklama so that the default description can
                        // name the installment.
                        string taksit = "";
                        var sonOdemeTarih = new DateTime?();
                        if (i == 0 && birinciTaksit == true)
                        {
                            // An exact match on "Taksit1". If no type has that text, reading
                            // Aciklama or Id on null throws.
                            var birinciTaksitId = tahakkukTipList.FirstOrDefault(x => x.Aciklama.Equals("Taksit1"));
                            taksit = birinciTaksitId.Aciklama;
                            model.TahakkukTipId = birinciTaksitId.Id;
                            var tarih = tahakkukTipTarihList.FirstOrDefault(x => x.TahakkukTipId == birinciTaksitId.Id);

                            if (tarih != null)
                                sonOdemeTarih = tarih.SonOdemeTarih;

                            ucret = dereceUcretList.FirstOrDefault(f => f.DereceId == item.DereceId
                            && f.TahakkukTipId == birinciTaksitId.Id);

                            if (ucret == null)
                                mesaj += " 1.Taksit İçin Tanımlı Ücret Bulunamadı";
                        }
                        else
                        {
                            // The Taksit2 branch runs on the second pass of a first-half date and
                            // on the only pass of a second-half date.
                            var ikinciTaksitId = tahakkukTipList.FirstOrDefault(x => x.Aciklama.Equals("Taksit2"));
                            taksit = ikinciTaksitId.Aciklama;
                            model.TahakkukTipId = ikinciTaksitId.Id;
                            var tarih = tahakkukTipTarihList.FirstOrDefault(x
                                        => x.TahakkukTipId == ikinciTaksitId.Id);

                            if (tarih != null)
                                sonOdemeTarih = tarih.SonOdemeTarih;

                            ucret = dereceUcretList.FirstOrDefault(f => f.DereceId == item.DereceId
                            && f.TahakkukTipId == ikinciTaksitId.Id);

                            if (ucret == null)
                                mesaj += " 2.Taksit İçin Tanımlı Ücret Bulunamadı";
                        }
                        // With no fee for this installment, the pass only adds the message line.
                        if (ucret != null)
                        {
                            // The amount is prorated on a copy, so the shared fee stays whole for
                            // the next member.
                            ucret = new UyeAidatDereceUcret { Ucret = ucret.Ucret };

                            if (birinciTaksit == true && model.TahakkukTarihi.Value.Month <= 6 && i == 0)
                            {

                                // Example: fee 1200 and a date in March give 200 a month and 6 − 3
                                // + 1 = 4 months, so 800. A date in June charges one month, 200.
                                double aylikUcret = (double)(ucret.Ucret / 6);
                                int kacAy = 6 - (int)model.TahakkukTarihi.Value.Month + 1;//buradaki farktır
                                double araAyUcret = kacAy * aylikUcret;
                                ucret.Ucret = araAyUcret;

                            }
                            else
                            {
                                // On Taksit2 of a first-half date the full fee is charged: 1200 /
                                // 6 × 6 = 1200.
                                double aylikUcret = (double)(ucret.Ucret / 6);
                                int kacAy = 6;
                                if (model.TahakkukTarihi.Value.Month <= 6)
                                {
                                    double araAyUcret = kacAy * aylikUcret;
                                    ucret.Ucret = araAyUcret;
                                }
                                else
                                {
                                    // Example: a date in September gives 12 − 9 + 1 = 4 months, 4
                                    // × 200 = 800. December gives one month, 200.
                                    kacAy = 12 - model.TahakkukTarihi.Value.Month + 1; //buradaki farktır
                                    double araAyUcret = kacAy * aylikUcret;
                                    ucret.Ucret = araAyUcret;
                                }
                            }


                            // Math.Round sends midpoints to the even digit by default. The rounded
                            // value is both shown in the message and stored.
                            ucret.Ucret = Math.Round((double)ucret.Ucret, 2);

                            Console.WriteLine(ucret.Ucret);
                            mesaj += $" Ücret : {ucret.Ucret} ";

                            // The exact type match uses the id written into model.TahakkukTipId in
                            // this pass.
                            var uyeAidatTahakkuk = await dbcontext.QueryFirstOrDefaultAsync<UyeAidatTahakkuk>(
                                "select * from TblUyeAidatTahakkuk where SicilId = @SicilId and Yil = @Yil and TahakkukTipId = @TahakkukTipId",
                                new { SicilId = item.Id, model.Yil, model.TahakkukTipId });


                            if (uyeAidatTahakkuk != null)
                                mesaj += " Zaten Eklenmiştir.";
                            else
                            {
                                string tahakkukNo = await dbcontext.QueryFirstOrDefaultAsync<string>("select TahakkukNo from TblUyeAidatTahakkuk order by TahakkukNo desc");


                                if (Int32.TryParse(tahakkukNo, out int tahakkukNoInt))
                                {
                                    tahakkukNoInt += 1;
                                    tahakkukNo = tahakkukNoInt.ToString().PadLeft(8, '0');
                                }
                                else
                                {
                                    tahakkukNo = "00000001";
                                }
                                // The counter is added after the stored maximum has been
                                // incremented, so rows queued in this call do not reuse the same
                                // number.
                                tahakkukNo = (Int32.Parse(tahakkukNo) + yeniTahakkukSayisi++).ToString().PadLeft(8, '0');
                                mesaj += " Eklendi.";

                                var modelItem = new UyeAidatTahakkuk()
                                {
                                    TahakkukNo = tahakkukNo,
                                    TahakkukTutari = ucret.Ucret,
                                    TahakkukTarihi = sonOdemeTarih,
                                    SicilId = item.Id,
                                    TahakkukTipId = model.TahakkukTipId == 0 ? null : model.TahakkukTipId,
                                    TahakkukTur = 1
                                };


                                if (!String.IsNullOrEmpty(model.TahakkukAciklama))
                                    modelItem.TahakkukAciklama = model.TahakkukAciklama;
                                else
                                {
                                    // Example: taksit "Taksit2" becomes "Yıllık Aidat Ücreti 2.
                                    // Taksit". A non-empty model description takes precedence.
                                    modelItem.TahakkukAciklama = "Yıllık Aidat Ücreti " +
                                        taksit.Replace("Taksit", "") + ". Taksit";
                                }

                                modelItem.Yil = model.Yil;

                                // The statements UyeAidatOlustur returns are only queued; nothing
                                // is run inside this method.
                                var kayit = await modelItem.UyeAidatOlustur(tokenInfo, dbcontext);

                                sqlExec.AddRange(kayit);
                            }

                        }

                        mesajList.Add(mesaj);
                    }

                }
            }

            // The caller must run the returned statements. The message list built above is not
            // returned.
            return sqlExec;
        }

        /// <summary>
        /// Queues prorated installment accruals as the Izmir variant does, but charges the months
        /// remaining after the date's month plus a share of that month by days. It returns the
        /// statements unrun.
        /// </summary>
        public static async Task<List<TSqlExec>> AskidanFaaleDonusTSqlExec(this TahakkukTopluOlusturDto model, TokenInfo tokenInfo, TSqlContext dbcontext)
        {
            List<TSqlExec> sqlExec = new List<TSqlExec>();
            // Accruals built in this call are not stored yet, so each new one counts on from them.
            int yeniTahakkukSayisi = 0;
            List<UyeUyeTanim> uyeList = new List<UyeUyeTanim>();

            if (model.TumUyeler)
            {
                uyeList = (await dbcontext.Listele<UyeUyeTanim>(new
                {
                    pagenumber = 1,
                    pagesize = 1
                })).ToList();
            }
            else
            {
                var uyeIdList = model.SicilNoList.Select(s => s.Id).ToList();
                uyeList = (await dbcontext.QueryAsync<UyeUyeTanim>(
                    "select * from TblUyeUyeTanim where Id in @uyeIdList", new { uyeIdList })).ToList();
            }

            // The due dates are read for the year of TahakkukTarihi, newest first, so
            // FirstOrDefault gives the latest date for a type.
            var tahakkukTipTarihList = (await dbcontext.Listele<UyeAidatTahakkukTipTarih>(new
            {
                id = model.TahakkukTarihi.Value.Year
            })).OrderByDescending(x => x.SonOdemeTarih);
            var tahakkukTipList = await dbcontext.Listele<UyeAidatTahakkukTip>(null);
            var dereceUcretList = await dbcontext.Listele<UyeAidatDereceUcret>(null);
            var dereceList = await dbcontext.Listele<UyeDereceTanim>(null);
            List<string> mesajList = new List<string>();

            foreach (var item in uyeList)
            {
                string mesaj = item.UyeSicilNo + " - " + item.FirmaUnvani + " ";
                var derece = dereceList.FirstOrDefault(f => f.Id == item.DereceId);

                if (derece == null)
                    mesaj += " Tanımlı Derece Bulunamadı";
                else
                    mesaj += " Derece : " + derece.Adi;


                UyeAidatDereceUcret ucret = new UyeAidatDereceUcret();

                if (model.TahakkukTutari.HasValue)
                {
                    ucret.Ucret = model.TahakkukTutari.Value;
                }
                else
                {
                    // This lookup ignores the type and only decides whether the member enters the
                    // installment loop.
                    ucret = dereceUcretList.FirstOrDefault(f => f.DereceId == item.DereceId);

                    if (ucret == null)
                        mesaj += " Tanımlı Ücret Bulunamadı";
                }

                if (ucret != null)
                {
                    bool birinciTaksit = false;
                    if (model.TahakkukTarihi.Value.Month <= 6)
                        birinciTaksit = true;

                    int dongu = birinciTaksit ? 2 : 1;
                    for (int i = 0; i < dongu; i++)
                    {
                        string taksit = "";
                        var sonOdemeTarih = new DateTime?();
                        // The first pass of a first-half date handles Taksit1; every other pass
                        // handles Taksit2.
                        if (i == 0 && birinciTaksit == true)
                        {
                            // An exact "Taksit1" match; a missing type makes the next line throw.
                            // The id goes into model.TahakkukTipId for the checks below.
                            var birinciTaksitId = tahakkukTipList.FirstOrDefault(x => x.Aciklama.Equals("Taksit1"));
                            taksit = birinciTaksitId.Aciklama;
                            model.TahakkukTipId = birinciTaksitId.Id;
                            var tarih = tahakkukTipTarihList.FirstOrDefault(x => x.TahakkukTipId == birinciTaksitId.Id);

                            if (tarih != null)
                                sonOdemeTarih = tarih.SonOdemeTarih;

                            // The installment's own fee replaces the gate fee. If none exists, the
                            // pass adds only the message.
                            ucret = dereceUcretList.FirstOrDefault(f => f.DereceId == item.DereceId
                            && f.TahakkukTipId == birinciTaksitId.Id);

                            if (ucret == null)
                                mesaj += " 1.Taksit İçin Tanımlı Ücret Bulunamadı";
                        }
                        else
                        {
                            var ikinciTaksitId = tahakkukTipList.FirstOrDefault(x => x.Aciklama.Equals("Taksit2"));
                            taksit = ikinciTaksitId.Aciklama;
                            model.TahakkukTipId = ikinciTaksitId.Id;
                            var tarih = tahakkukTipTarihList.FirstOrDefault(x
                                        => x.TahakkukTipId == ikinciTaksitId.Id);

                            if (tarih != null)
                                sonOdemeTarih = tarih.SonOdemeTarih;

                            ucret = dereceUcretList.FirstOrDefault(f => f.DereceId == item.DereceId
                            && f.TahakkukTipId == ikinciTaksitId.Id);

                            if (ucret == null)
                                mesaj += " 2.Taksit İçin Tanımlı Ücret Bulunamadı";
                        }
                        if (ucret != null)
                        {
                            // The amount is prorated on a copy, so the shared fee stays whole for
                            // the next member.
                            ucret = new UyeAidatDereceUcret { Ucret = ucret.Ucret };
                            if (birinciTaksit == true && model.TahakkukTarihi.Value.Month <= 6 && i == 0)
                            {
                                // Example: fee 1200 and 31 May give 200 a month and 6 − 5 = 1
                                // month, so 200. The days come to 30 − 31 = −1, which is reset to
                                // 1 day of ≈ 6.67. Amount ≈ 206.67.
                                double aylikUcret = (double)(ucret.Ucret / 6);
                                int kacAy = 6 - (int)model.TahakkukTarihi.Value.Month;
                                double araAyUcret = kacAy * aylikUcret;
                                double gunclukUcret = (double)(aylikUcret / 30);
                                int kacGunVar = 30 - model.TahakkukTarihi.Value.Day;
                                if (kacGunVar < 0) kacGunVar = 1;

                                double buAykiGunlukUcret = kacGunVar * gunclukUcret;
                                ucret.Ucret = araAyUcret + buAykiGunlukUcret;

                            }
                            else
                            {
                                // On Taksit2 of a first-half date all six months are charged, the
                                // whole fee.
                                double aylikUcret = (double)(ucret.Ucret / 6);
                                int kacAy = 6;
                                if (model.TahakkukTarihi.Value.Month <= 6)
                                {
                                    double araAyUcret = kacAy * aylikUcret;
                                    ucret.Ucret = araAyUcret;
                                }
                                else
                                {
                                    // Example: fee 1200 and 30 November give 12 − 11 = 1 month,
                                    // 200, plus 30 − 30 = 0 days, so 200.
                                    kacAy = 12 - model.TahakkukTarihi.Value.Month;
                                    double araAyUcret = kacAy * aylikUcret;
                                    double gunclukUcret = (double)(aylikUcret / 30);
                                    int kacGunVar = 30 - model.TahakkukTarihi.Value.Day;
                                    if (kacGunVar < 0) kacGunVar = 1;
                                    double buAykiGunlukUcret = kacGunVar * gunclukUcret;
                                    ucret.Ucret = araAyUcret + buAykiGunlukUcret;
                                }
                            }


                            // The amount is rounded to two decimals before the message and the
                            // accrual use it.
                            ucret.Ucret = Math.Round((double) ucret.Ucret, 2);

                            Console.WriteLine(ucret.Ucret);
                            mesaj += $" Ücret : {ucret.Ucret} ";

                            // The duplicate check reads stored rows only. Rows queued earlier in
                            // this call are not seen.
                            var uyeAidatTahakkuk = await dbcontext.QueryFirstOrDefaultAsync<UyeAidatTahakkuk>(
                                "select * from TblUyeAidatTahakkuk where SicilId = @SicilId and Yil = @Yil and TahakkukTipId = @TahakkukTipId",
                                new { SicilId = item.Id, model.Yil, model.TahakkukTipId });


                            if (uyeAidatTahakkuk != null)
                                mesaj += " Zaten Eklenmiştir.";
                            else
                            {
                                string tahakkukNo = await dbcontext.QueryFirstOrDefaultAsync<string>("select TahakkukNo from TblUyeAidatTahakkuk order by TahakkukNo desc");


                                if (Int32.TryParse(tahakkukNo, out int tahakkukNoInt))
                                {
                                    tahakkukNoInt += 1;
                                    tahakkukNo = tahakkukNoInt.ToString().PadLeft(8, '0');
                                }
                                else
                                {
                                    tahakkukNo = "00000001";
                                }
                                // Example: stored maximum "00000041" gives 42 for the first queued
                                // row and 43 for the second, as the counter advances after each.
                                tahakkukNo = (Int32.Parse(tahakkukNo) + yeniTahakkukSayisi++).ToString().PadLeft(8, '0');
                                mesaj += " Eklendi.";

                                var modelItem = new UyeAidatTahakkuk()
                                {
                                    TahakkukNo = tahakkukNo,
                                    TahakkukTutari = ucret.Ucret,
                                    TahakkukTarihi = sonOdemeTarih,
                                    SicilId = item.Id,
                                    TahakkukTipId = model.TahakkukTipId == 0 ? null : model.TahakkukTipId,
                                    TahakkukTur = 1
                                };


                                if (!String.IsNullOrEmpty(model.TahakkukAciklama))
                                    modelItem.TahakkukAciklama = model.TahakkukAciklama;
                                else
                                {
                                    // Without a model description, the installment digit is taken
                                    // from the type's Aciklama, so "Taksit1" gives "Yıllık Aidat
                                    // Ücreti 1. Taksit".
                                    modelItem.TahakkukAciklama = "Yıllık Aidat Ücreti " +
                                        taksit.Replace("Taksit", "") + ". Taksit";
                                }

                                modelItem.Yil = model.Yil;

                                var kayit = await modelItem.UyeAidatOlustur(tokenInfo, dbcontext);

                                sqlExec.AddRange(kayit);
                            }

                        }

                        mesajList.Add(mesaj);
                    }

                }
            }
            // Returns the queued statements, which the caller must run.
            return sqlExec;
        }


        /// <summary>
        /// Prorates a member's installments up to the date of TahakkukTarihi. For a first-half date
        /// it creates or shortens an unpaid Taksit1 and queues deletion of a stored Taksit2. For a
        /// second-half date it shortens a stored Taksit2. Statements are returned unrun.
        /// </summary>
        public static async Task<List<TSqlExec>> FaaldenAskiyaDonusTSqlExec(this TahakkukTopluOlusturDto model, TokenInfo tokenInfo, TSqlContext dbcontext)
        {

            List<TSqlExec> sqlExec = new List<TSqlExec>();
            // Accruals built in this call are not stored yet, so each new one counts on from them.
            int yeniTahakkukSayisi = 0;
            List<UyeUyeTanim> uyeList = new List<UyeUyeTanim>();

            if (model.TumUyeler)
            {
                uyeList = (await dbcontext.Listele<UyeUyeTanim>(new
                {
                    pagenumber = 1,
                    pagesize = 1
                })).ToList();
            }
            else
            {
                var uyeIdList = model.SicilNoList.Select(s => s.Id).ToList();
                uyeList = (await dbcontext.QueryAsync<UyeUyeTanim>(
                    "select * from TblUyeUyeTanim where Id in @uyeIdList", new { uyeIdList })).ToList();
            }
            // The half-year split and the pass count come from the one date and hold for every
            // member.
            bool birinciTaksit = false;
            if (model.TahakkukTarihi.Value.Month <= 6)
                birinciTaksit = true;

            int dongu = birinciTaksit ? 2 : 1;
            List<string> mesajList = new List<string>();
            foreach (var item in uyeList)
            {
                string mesaj = item.UyeSicilNo + " - " + item.FirmaUnvani + " ";

                for (int i = 0; i < dongu; i++)
                {
                    // All four lookup tables are read again on each pass of each member, so one
                    // call makes four list queries per pass.
                    var tahakkukTipTarihList = (await dbcontext.Listele<UyeAidatTahakkukTipTarih>(null)).OrderByDescending(x => x.SonOdemeTarih);
                    var tahakkukTipList = await dbcontext.Listele<UyeAidatTahakkukTip>(null);
                    var dereceUcretList = await dbcontext.Listele<UyeAidatDereceUcret>(null);
                    var dereceList = await dbcontext.Listele<UyeDereceTanim>(null);

                    UyeAidatDereceUcret ucret = new UyeAidatDereceUcret();
                    ucret = dereceUcretList.FirstOrDefault(f => f.DereceId == item.DereceId);

                    var sonOdemeTarih = new DateTime?();
                    if (i == 0 && birinciTaksit == true)
                    {

                        // An exact "Taksit1" match; without it, reading Id throws.
                        // model.TahakkukTipId is set to it for the lookup below.
                        var birinciTaksitId = tahakkukTipList.FirstOrDefault(x => x.Aciklama.Equals("Taksit1"));
                        model.TahakkukTipId = birinciTaksitId.Id;
                        Console.WriteLine("1.taksit id " + birinciTaksitId.Id);
                        var tarih = tahakkukTipTarihList.FirstOrDefault(x => x.TahakkukTipId == birinciTaksitId.Id);

                        if (tarih != null)
                            sonOdemeTarih = tarih.SonOdemeTarih;

                        ucret = dereceUcretList.FirstOrDefault(f => f.DereceId == item.DereceId
                        && f.TahakkukTipId == birinciTaksitId.Id);

                        if (ucret == null)
                            mesaj += " 1.Taksit İçin Tanımlı Ücret Bulunamadı";

                        // Finds this member's stored Taksit1 for model.Yil. That decides between
                        // creating a new row and updating the stored one.
                        var uyeAidatTahakkuk = await dbcontext.QueryFirstOrDefaultAsync<UyeAidatTahakkuk>(
                               "select * from TblUyeAidatTahakkuk where SicilId = @SicilId and Yil = @Yil and TahakkukTipId = @TahakkukTipId",
                               new { SicilId = item.Id, model.Yil, model.TahakkukTipId });
                        Console.WriteLine(uyeAidatTahakkuk);
                        //1.taksit kaydı yoksa ekleme kaydı
                        if (uyeAidatTahakkuk == null)
                        {
                            Console.WriteLine("1.taksit oluşturulacak.");
                            if (ucret != null)
                            {
                                if (birinciTaksit == true &&
                                    model.TahakkukTarihi.Value.Month <= 6 && i == 0)
                                {
                                    // Months are counted up to and including the date's month.
                                    // Example: fee 1200 and April give 200 × 4 = 800.
                                    double aylikUcret = (double)(ucret.Ucret / 6);

                                    int kacAy = (int)model.TahakkukTarihi.Value.Month;

                                    double araAyUcret = kacAy * aylikUcret;

                                    ucret.Ucret = araAyUcret;

                                    // The number is read from stored rows; the counter on the line
                                    // after next keeps rows queued in this call apart.
                                    string tahakkukNo = await dbcontext.QueryFirstOrDefaultAsync<string>("select TahakkukNo from TblUyeAidatTahakkuk order by TahakkukNo desc");

                                    if (Int32.TryParse(tahakkukNo, out int tahakkukNoInt))
                                    {
                                        tahakkukNoInt += 1;
                                        tahakkukNo = tahakkukNoInt.ToString().PadLeft(8, '0');
                                    }
                                    else
                                    {
                                        tahakkukNo = "00000001";
                                    }
                                    tahakkukNo = (Int32.Parse(tahakkukNo) + yeniTahakkukSayisi++).ToString().PadLeft(8, '0');

                                    // The amount is rounded to two decimals here. The row carries
                                    // the latest Taksit1 due date, or null if none is stored.
                                    var modelItem = new UyeAidatTahakkuk()
                                    {
                                        TahakkukTutari = Math.Round((double)ucret.Ucret, 2),
                                        TahakkukNo = tahakkukNo,
                                        TahakkukTarihi = sonOdemeTarih,
                                        SicilId = item.Id,
                                        TahakkukTipId = model.TahakkukTipId == 0 ? null : model.TahakkukTipId,
                                        TahakkukTur = 1
                                    };

                                    if (!String.IsNullOrEmpty(model.TahakkukAciklama))
                                        modelItem.TahakkukAciklama = model.TahakkukAciklama;
                                    else
                                    {
                                        // The digit comes from the matched type's Aciklama, so
                                        // "Taksit1" gives "Yıllık Aidat Ücreti 1. Taksit".
                                        modelItem.TahakkukAciklama = "Yıllık Aidat Ücreti " +
                                            birinciTaksitId.Aciklama.Replace("Taksit", "") + ". Taksit";
                                    }
                                    modelItem.Yil = model.Yil;

                                    var kayit = await modelItem.UyeAidatOlustur(tokenInfo, dbcontext);

                                    sqlExec.AddRange(kayit);


                                }
                            }

                        }
                        else //1.taksit aidat kaydı varsa ve ödenmediği anlaşılırsa tutar dönüşümü yap
                        {
                            //ödenen varsa değiştiremeyiz..
                            Alpha.UyeAidat.Model.Entities.UyeAidatTahakkuk test = new UyeAidatTahakkuk()
                            {
                                OdemeDurumu = uyeAidatTahakkuk.OdemeDurumu
                            };
                            //ödenmemişse devam et
                            if (!test.OdemeDurumu.GetValueOrDefault())
                            {
                                // A null OdemeDurumu counts as unpaid through GetValueOrDefault. A
                                // paid Taksit1 is left as stored.
                                Console.WriteLine("1.taksit var güncellenecek");
                                if (ucret != null)
                                {
                                    if (birinciTaksit == true &&
                                        model.TahakkukTarihi.Value.Month <= 6 && i == 0)
                                    {
                                        // The same proration as for a new row: fee 1200 and June
                                        // give 200 × 6 = 1200.
                                        double aylikUcretNew = (double)(ucret.Ucret / 6);

                                        int kacAyNew = (int)model.TahakkukTarihi.Value.Month;

                                        double araAyUcretNew = kacAyNew * aylikUcretNew;

                                        ucret.Ucret = araAyUcretNew;

                                        // The stored row's fields are copied over with the new
                                        // rounded amount. ParcalanmaTarihi takes the row's old
                                        // TahakkukTarihi.
                                        var modelItem =
                                            new UyeAidatTahakkuk()
                                            {
                                                TahakkukTutari = Math.Round((double)ucret.Ucret, 2),
                                                Id=uyeAidatTahakkuk.Id,
                                                 OdemeTarihi=uyeAidatTahakkuk.OdemeTarihi,
                                                SicilId = uyeAidatTahakkuk.SicilId,
                                                 TahakkukNo=uyeAidatTahakkuk.TahakkukNo,
                                                 TahakkukTarihi=uyeAidatTahakkuk.TahakkukTarihi,
                                                  TahakkukAciklama=uyeAidatTahakkuk.TahakkukAciklama,
                                                  TahakkukTipId=model.TahakkukTipId,
                                                  Yil = uyeAidatTahakkuk.Yil, GecikmeTutari = uyeAidatTahakkuk.GecikmeTutari, OdemeTutari = uyeAidatTahakkuk.OdemeTutari,
                                                  TahakkukTur=1,
                                                  ParcalanmaTarihi=uyeAidatTahakkuk.TahakkukTarihi
                                        };

                                        var kayit = await modelItem.UyeAidatGuncelle(tokenInfo, dbcontext);

                                        sqlExec.AddRange(kayit);


                                    }
                                }
                            }
                        }

                        //2.taksit kaydı silinecek.
                        Console.WriteLine("2.taksit sil");
                        // Taksit2 is looked up whatever happened to Taksit1. The exact match
                        // throws if no "Taksit2" type exists, and model.TahakkukTipId is moved to
                        // it.
                        var ikinciTaksitId = tahakkukTipList.FirstOrDefault(x => x.Aciklama.Equals("Taksit2"));
                        model.TahakkukTipId = ikinciTaksitId.Id;

                        var aidattaksit2 = await dbcontext.QueryFirstOrDefaultAsync<UyeAidatTahakkuk>(
                                        "select * from TblUyeAidatTahakkuk where SicilId = @SicilId and Yil = @Yil and TahakkukTipId = @TahakkukTipId",
                                        new { SicilId = item.Id, model.Yil, model.TahakkukTipId });
                        Console.WriteLine(aidattaksit2);

                        // A stored Taksit2 is queued for deletion through UyeAidatSil, whether or
                        // not it is marked paid.
                        if (aidattaksit2 != null)
                        {
                            var kayit = await aidattaksit2.UyeAidatSil(tokenInfo, dbcontext);
                            sqlExec.AddRange(kayit);

                        }
                    }
                    else
                    {
                        // This branch serves the second pass of a first-half date and the only
                        // pass of a second-half date.
                        Console.WriteLine("ikinci taksit için güncelleme yap ");
                        // Here the match is by Contains, not Equals, so the first type whose
                        // Aciklama contains "Taksit2" is used.
                        var ikinciTaksitId = tahakkukTipList.FirstOrDefault(x => x.Aciklama.Contains("Taksit2"));
                        model.TahakkukTipId = ikinciTaksitId.Id;
                        var tarih = tahakkukTipTarihList.FirstOrDefault(x
                                    => x.TahakkukTipId == ikinciTaksitId.Id);

                        if (tarih != null)
                            sonOdemeTarih = tarih.SonOdemeTarih;

                        ucret = dereceUcretList.FirstOrDefault(f => f.DereceId == item.DereceId
                        && f.TahakkukTipId == ikinciTaksitId.Id);

                        if (ucret == null)
                            mesaj += " 1.Taksit İçin Tanımlı Ücret Bulunamadı";


                        var uyeAidatTahakkuk = await dbcontext.QueryFirstOrDefaultAsync<UyeAidatTahakkuk>(
                                       "select * from TblUyeAidatTahakkuk where SicilId = @SicilId and Yil = @Yil and TahakkukTipId = @TahakkukTipId",
                                       new { SicilId = item.Id, model.Yil, model.TahakkukTipId });

                        // Only an existing Taksit2 with a fee is shortened; a missing one is not
                        // created, and one with no fee stays as stored.
                        if (uyeAidatTahakkuk != null && ucret != null)
                        {

                            // A first-half date keeps the full fee: 1200 / 6 × 6 = 1200. A
                            // second-half date charges the months past June: September gives 9 − 6
                            // = 3 months, 600, with no day share.
                            double aylikUcret = ucret.Ucret / 6;
                            int kacAy = 6;
                            if (model.TahakkukTarihi.Value.Month <= 6)
                            {
                                double araAyUcret = kacAy * aylikUcret;
                                ucret.Ucret = araAyUcret;
                            }
                            else
                            {

                                kacAy = (int)model.TahakkukTarihi.Value.Month - 6;
                                double araAyUcret = kacAy * aylikUcret;
                                double gunclukUcret = Math.Round(aylikUcret / 30, 2);
                                int kacGunVar = 30 - (int)model.TahakkukTarihi.Value.Day;
                                ucret.Ucret = araAyUcret;
                                Console.WriteLine("ucret------ " + ucret.Ucret);
                            }
                            // The stored row is updated in place. Its amount is rounded to two
                            // decimals, and its old TahakkukTarihi is copied into
                            // ParcalanmaTarihi.
                            uyeAidatTahakkuk.TahakkukTutari = Math.Round((double)ucret.Ucret, 2);
                            uyeAidatTahakkuk.ParcalanmaTarihi = uyeAidatTahakkuk.TahakkukTarihi;
                            var kayit = await uyeAidatTahakkuk.UyeAidatGuncelle(tokenInfo, dbcontext);

                            sqlExec.AddRange(kayit);


                        }
                    }
                    // Clears the due date so that the next pass starts with none.
                    sonOdemeTarih = null;
                }
            }

            // Returns the insert, update and delete statements in member and pass order; the
            // caller runs them.
            return sqlExec;
        }

        /// <summary>
        /// Follows the same flow as FaaldenAskiyaDonusTSqlExec: it creates or shortens an unpaid
        /// Taksit1, queues deletion of a stored Taksit2 for first-half dates, and shortens a stored
        /// Taksit2 for second-half dates.
        /// </summary>
        public static async Task<List<TSqlExec>> FaaldenAskiyaDonusTSqlExecIzmir(this TahakkukTopluOlusturDto model, TokenInfo tokenInfo, TSqlContext dbcontext)
        {

            List<TSqlExec> sqlExec = new List<TSqlExec>();
            // Accruals built in this call are not stored yet, so each new one counts on from them.
            int yeniTahakkukSayisi = 0;
            List<UyeUyeTanim> uyeList = new List<UyeUyeTanim>();

            if (model.TumUyeler)
            {
                uyeList = (await dbcontext.Listele<UyeUyeTanim>(new
                {
                    pagenumber = 1,
                    pagesize = 1
                })).ToList();
            }
            else
            {
                var uyeIdList = model.SicilNoList.Select(s => s.Id).ToList();
                uyeList = (await dbcontext.QueryAsync<UyeUyeTanim>(
                    "select * from TblUyeUyeTanim where Id in @uyeIdList", new { uyeIdList })).ToList();
            }
            bool birinciTaksit = false;
            if (model.TahakkukTarihi.Value.Month <= 6)
                birinciTaksit = true;

            // Example: a date in March gives two passes for every member, Taksit1 then Taksit2; a
            // date in July gives one, the Taksit2 branch.
            int dongu = birinciTaksit ? 2 : 1;
            List<string> mesajList = new List<string>();
            foreach (var item in uyeList)
            {
                string mesaj = item.UyeSicilNo + " - " + item.FirmaUnvani + " ";

                for (int i = 0; i < dongu; i++)
                {
                    // The tables are reloaded on each pass, so each pass works on freshly read fee
                    // objects.
                    var tahakkukTipTarihList = (await dbcontext.Listele<UyeAidatTahakkukTipTarih>(null)).OrderByDescending(x => x.SonOdemeTarih);
                    var tahakkukTipList = await dbcontext.Listele<UyeAidatTahakkukTip>(null);
                    var dereceUcretList = await dbcontext.Listele<UyeAidatDereceUcret>(null);
                    var dereceList = await dbcontext.Listele<UyeDereceTanim>(null);

                    UyeAidatDereceUcret ucret = new UyeAidatDereceUcret();
                    ucret = dereceUcretList.FirstOrDefault(f => f.DereceId == item.DereceId);

                    var sonOdemeTarih = new DateTime?();
                    if (i == 0 && birinciTaksit == true)
                    {

                        // An exact "Taksit1" match, needed for the Id read; its id is written into
                        // model.TahakkukTipId.
                        var birinciTaksitId = tahakkukTipList.FirstOrDefault(x => x.Aciklama.Equals("Taksit1"));
                        model.TahakkukTipId = birinciTaksitId.Id;
                        Console.WriteLine("1.taksit id " + birinciTaksitId.Id);
                        var tarih = tahakkukTipTarihList.FirstOrDefault(x => x.TahakkukTipId == birinciTaksitId.Id);

                        if (tarih != null)
                            sonOdemeTarih = tarih.SonOdemeTarih;

                        ucret = dereceUcretList.FirstOrDefault(f => f.DereceId == item.DereceId
                        && f.TahakkukTipId == birinciTaksitId.Id);

                        if (ucret == null)
                            mesaj += " 1.Taksit İçin Tanımlı Ücret Bulunamadı";

                        // Finds the member's stored Taksit1 for the year, to choose between
                        // creating and updating.
                        var uyeAidatTahakkuk = await dbcontext.QueryFirstOrDefaultAsync<UyeAidatTahakkuk>(
                               "select * from TblUyeAidatTahakkuk where SicilId = @SicilId and Yil = @Yil and TahakkukTipId = @TahakkukTipId",
                               new { SicilId = item.Id, model.Yil, model.TahakkukTipId });
                        Console.WriteLine(uyeAidatTahakkuk);
                        //1.taksit kaydı yoksa ekleme kaydı
                        if (uyeAidatTahakkuk == null)
                        {
                            Console.WriteLine("1.taksit oluşturulacak.");
                            if (ucret != null)
                            {
                                if (birinciTaksit == true &&
                                    model.TahakkukTarihi.Value.Month <= 6 && i == 0)
                                {

                                    // Months counted to and including the date's month. Example:
                                    // fee 1200 and February give 200 × 2 = 400.
                                    double aylikUcret = (double)(ucret.Ucret / 6);

                                    int kacAy = (int)model.TahakkukTarihi.Value.Month;

                                    double araAyUcret = kacAy * aylikUcret;

                                    ucret.Ucret = araAyUcret;

                                    string tahakkukNo = await dbcontext.QueryFirstOrDefaultAsync<string>("select TahakkukNo from TblUyeAidatTahakkuk order by TahakkukNo desc");

                                    if (Int32.TryParse(tahakkukNo, out int tahakkukNoInt))
                                    {
                                        tahakkukNoInt += 1;
                                        tahakkukNo = tahakkukNoInt.ToString().PadLeft(8, '0');
                                    }
                                    else
                                    {
                                        tahakkukNo = "00000001";
                                    }
                                    // Example: stored "00000041" gives 42, then 43 for the next
                                    // queued row in this call.
                                    tahakkukNo = (Int32.Parse(tahakkukNo) + yeniTahakkukSayisi++).ToString().PadLeft(8, '0');

                                    var modelItem = new UyeAidatTahakkuk()
                                    {
                                        TahakkukTutari = Math.Round((double)ucret.Ucret, 2),
                                        TahakkukNo = tahakkukNo,
                                        TahakkukTarihi = sonOdemeTarih,
                                        SicilId = item.Id,
                                        TahakkukTipId = model.TahakkukTipId == 0 ? null : model.TahakkukTipId,
                                        TahakkukTur = 1
                                    };

                                    if (!String.IsNullOrEmpty(model.TahakkukAciklama))
                                        modelItem.TahakkukAciklama = model.TahakkukAciklama;
                                    else
                                    {
                                        // The default description takes the digit from "Taksit1",
                                        // giving "Yıllık Aidat Ücreti 1. Taksit".
                                        modelItem.TahakkukAciklama = "Yıllık Aidat Ücreti " +
                                            birinciTaksitId.Aciklama.Replace("Taksit", "") + ". Taksit";
                                    }
                                    modelItem.Yil = model.Yil;

                                    var kayit = await modelItem.UyeAidatOlustur(tokenInfo, dbcontext);

                                    sqlExec.AddRange(kayit);


                                }
                            }

                        }
                        else //1.taksit aidat kaydı varsa ve ödenmediği anlaşılırsa tutar dönüşümü yap
                        {
                            //ödenen varsa değiştiremeyiz..
                            Alpha.UyeAidat.Model.Entities.UyeAidatTahakkuk test = new UyeAidatTahakkuk()
                            {
                                OdemeDurumu = uyeAidatTahakkuk.OdemeDurumu
                            };
                            //ödenmemişse devam et
                            if (!test.OdemeDurumu.GetValueOrDefault())
                            {
                                // Only an unpaid Taksit1 is changed; a null OdemeDurumu counts as
                                // unpaid.
                                Console.WriteLine("1.taksit var güncellenecek");
                                if (ucret != null)
                                {
                                    if (birinciTaksit == true &&
                                        model.TahakkukTarihi.Value.Month <= 6 && i == 0)
                                    {
                                        double aylikUcretNew = (double)(ucret.Ucret / 6);
                                        int kacAyNew = (int)model.TahakkukTarihi.Value.Month;
                                        double araAyUcretNew = kacAyNew * aylikUcretNew;
                                        ucret.Ucret = araAyUcretNew;

                                        var modelItem =
                                            new UyeAidatTahakkuk()
                                            {
                                                TahakkukTutari =Convert.ToDouble(ucret.Ucret),
                                                Id = uyeAidatTahakkuk.Id,
                                                OdemeTarihi = uyeAidatTahakkuk.OdemeTarihi,
                                                SicilId = uyeAidatTahakkuk.SicilId,
                                                TahakkukNo = uyeAidatTahakkuk.TahakkukNo,
                                                TahakkukTarihi = uyeAidatTahakkuk.TahakkukTarihi,
                                                TahakkukAciklama = uyeAidatTahakkuk.TahakkukAciklama,
                                                TahakkukTipId = model.TahakkukTipId,
                                                Yil = uyeAidatTahakkuk.Yil, GecikmeTutari = uyeAidatTahakkuk.GecikmeTutari, OdemeTutari = uyeAidatTahakkuk.OdemeTutari,
                                                TahakkukTur = 1,
                                                ParcalanmaTarihi = uyeAidatTahakkuk.TahakkukTarihi
                                        };

                                        var kayit = await modelItem.UyeAidatGuncelle(tokenInfo, dbcontext);

                                        sqlExec.AddRange(kayit);


                                    }
                                }
                            }
                        }

                        //2.taksit kaydı silinecek.
                        Console.WriteLine("2.taksit sil");
                        // An exact "Taksit2" match; the id replaces model.TahakkukTipId before the
                        // lookup.
                        var ikinciTaksitId = tahakkukTipList.FirstOrDefault(x => x.Aciklama.Equals("Taksit2"));
                        model.TahakkukTipId = ikinciTaksitId.Id;

                        var aidattaksit2 = await dbcontext.QueryFirstOrDefaultAsync<UyeAidatTahakkuk>(
                                        "select * from TblUyeAidatTahakkuk where SicilId = @SicilId and Yil = @Yil and TahakkukTipId = @TahakkukTipId",
                                        new { SicilId = item.Id, model.Yil, model.TahakkukTipId });
                        Console.WriteLine(aidattaksit2);

                        // Any stored Taksit2 for the year is queued for deletion.
                        if (aidattaksit2 != null)
                        {
                            var kayit = await aidattaksit2.UyeAidatSil(tokenInfo, dbcontext);
                            sqlExec.AddRange(kayit);

                        }
                    }
                    else
                    {
                        Console.WriteLine("ikinci taksit için güncelleme yap ");
                        // Contains match on "Taksit2"; a missing type makes the next line throw.
                        var ikinciTaksitId = tahakkukTipList.FirstOrDefault(x => x.Aciklama.Contains("Taksit2"));
                        model.TahakkukTipId = ikinciTaksitId.Id;
                        var tarih = tahakkukTipTarihList.FirstOrDefault(x
                                    => x.TahakkukTipId == ikinciTaksitId.Id);

                        if (tarih != null)
                            sonOdemeTarih = tarih.SonOdemeTarih;

                        // This installment's own fee; without it the stored Taksit2 is left
                        // unchanged.
                        ucret = dereceUcretList.FirstOrDefault(f => f.DereceId == item.DereceId
                        && f.TahakkukTipId == ikinciTaksitId.Id);

                        if (ucret == null)
                            mesaj += " 1.Taksit İçin Tanımlı Ücret Bulunamadı";


                        var uyeAidatTahakkuk = await dbcontext.QueryFirstOrDefaultAsync<UyeAidatTahakkuk>(
                                       "select * from TblUyeAidatTahakkuk where SicilId = @SicilId and Yil = @Yil and TahakkukTipId = @TahakkukTipId",
                                       new { SicilId = item.Id, model.Yil, model.TahakkukTipId });

                        // Only an existing Taksit2 with a fee is shortened; a missing one is not
                        // created, and one with no fee stays as stored.
                        if (uyeAidatTahakkuk != null && ucret != null)
                        {

                            double aylikUcret = ucret.Ucret / 6;
                            int kacAy = 6;
                            if (model.TahakkukTarihi.Value.Month <= 6)
                            {
                                double araAyUcret = kacAy * aylikUcret;
                                ucret.Ucret = araAyUcret;
                            }
                            else
                            {

                                // Example: fee 1200 and October give 10 − 6 = 4 months, 4 × 200 =
                                // 800, with no day share.
                                kacAy = (int)model.TahakkukTarihi.Value.Month - 6;
                                double araAyUcret = Convert.ToDouble(kacAy * aylikUcret);
                                double gunclukUcret = Math.Round(aylikUcret / 30, 2);
                                int kacGunVar = 30 - (int)model.TahakkukTarihi.Value.Day;
                                ucret.Ucret = araAyUcret;
                                Console.WriteLine("ucret------ " + ucret.Ucret);
                            }
                            // Rounded to two decimals. ParcalanmaTarihi keeps the row's previous
                            // TahakkukTarihi.
                            uyeAidatTahakkuk.TahakkukTutari = Math.Round((double)ucret.Ucret, 2);
                            uyeAidatTahakkuk.ParcalanmaTarihi = uyeAidatTahakkuk.TahakkukTarihi;
                            var kayit = await uyeAidatTahakkuk.UyeAidatGuncelle(tokenInfo, dbcontext);

                            sqlExec.AddRange(kayit);


                        }
                    }
                    sonOdemeTarih = null;
                }
            }

            // Returns all queued statements for the caller to run.
            return sqlExec;
        }



    }
}
