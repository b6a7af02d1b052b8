/*
 * Builds lists of delete commands (TSqlExec) that remove the stock and member ledger rows linked
 * to a TescilBeyannameDetay or a TescilDevir. Each method first reads the stored rows through the
 * TSqlContext. For each row to delete, it stamps an entity with the caller's token via
 * SetTokenForDelete and pairs it with a command from DatabaseCommandHelper.TakeDeleteCommand. The
 * methods only collect these commands and run none of them, so the order of the returned list is
 * the order in which the rows were found.
 */
using Telvenor.Data;
using Telvenor.Exceptions;
using Telvenor.Model.General;
using Alpha.Tescil.Model.Entities;
using Alpha.UyeAidat.Model.Entities;
using Alpha.UyeYonetim.Model;
using Alpha.UyeYonetim.Model.ContextModel;
using Alpha.UyeYonetim.Model.Entities;
using Dapper;
using Microsoft.EntityFrameworkCore;

namespace Alpha.UyeYonetim.Context
{




	public static partial class TransactionExtention
	{
		
		
		/// <summary>
		/// Needs masterinfo, otherwise it throws error code 9000. When the detail with tentity.Id
		/// is not stored, the list comes back empty. Otherwise it holds, in order: the detail
		/// itself, its component movements, its "G" and "C" movements, and its Borclandirma entry.
		/// </summary>
		public static async Task<List<TSqlExec>> DeleteBBSClear<Tentity>(this Tentity tentity,TescilBeyanname masterinfo, TokenInfo tokenInfo, TSqlContext dbcontext ) where Tentity : TescilBeyannameDetay
		{
			if (masterinfo == null)
				throw new TelvenorException<UyeYonetimErrorCodesModel>(9000);

			List<TSqlExec> transactions = new List<TSqlExec>();

			// The lookup is by Id alone. Every later step sits inside this check, so a missing
			// detail produces no commands at all.
			var sirketIslemBilgi = await dbcontext.FirstAsync<TescilBeyannameDetay>(new { tentity.Id });
			if (sirketIslemBilgi != null)
			{
                // The detail's own delete is added first, using the passed entity as it stands
                // rather than the stored copy.
                tentity.SetTokenForDelete(tokenInfo);
                transactions.Add(new TSqlExec()
				{
					Command = DatabaseCommandHelper.TakeDeleteCommand(tentity),
					Item = tentity
				});

				// Joins TblStockBilesenTanim with its detail rows on BilesenId. It keeps headers
				// whose UstStockId equals the detail's UrunId and whose EtDonusum is 0, giving one
				// row per component StockId.
				var query = $@"SELECT     dbo.TblStockBilesenTanim.UstStockId, dbo.TblStockBilesenTanim.UstStockMiktar, dbo.TblStockBilesenTanimDetay.StockMiktar, dbo.TblStockBilesenTanimDetay.Tip, dbo.TblStockBilesenTanimDetay.StockId, dbo.TblStockBilesenTanimDetay.BirimId, dbo.TblStockBilesenTanim.Id
FROM        dbo.TblStockBilesenTanim INNER JOIN
                  dbo.TblStockBilesenTanimDetay ON dbo.TblStockBilesenTanim.Id = dbo.TblStockBilesenTanimDetay.BilesenId
WHERE dbo.TblStockBilesenTanim.UstStockId = {tentity.UrunId}  AND dbo.TblStockBilesenTanim.EtDonusum = 0";


				var listtttt = await dbcontext.Listele<Bilesen>(query);

				foreach (var item in listtttt)
				{
					// For each component, it looks for the "G" movement flagged Bilesen for that
					// StockId under this detail and BeyannameId. Components without such a
					// movement are skipped.
					var bbsStockHareket = await dbcontext.FirstAsync<BBSStockHareket>(new { IslemDetayId = tentity.Id, IslemTipiId = Convert.ToInt32(StokHareketTipler.TescilBeyanname), Tip = "G", Bilesen = true, item.StockId, IslemId = tentity.BeyannameId });
					if (bbsStockHareket != null)
					{
						long? VarsayilanBirimId = await dbcontext.QueryFirstAsync<long?>("select ISNULL(VarsayilanBirimId,0) as VarsayilanBirimId from TblStockMaster where Id = @StockId", new { item.StockId });

						long? StockTipGrupId = await dbcontext.QueryFirstOrDefaultAsync<long?>("select StockTipGrupId from TblStockTipGrupEslestirme where StockId = @StockId  ", new { item.StockId });

                        // This lookup only gates the delete. When masterinfo.TescilTipId has no
                        // TescilTipTanim row, no component movement is deleted, even if one was
                        // found.
                        var stockTipGrup = await dbcontext.FirstAsync<TescilTipTanim>(new { Id = masterinfo.TescilTipId });
                        if (stockTipGrup != null)
						{


							BBSStockHareket bbsStockHareketBilesen = new BBSStockHareket();


							// A fresh object is filled from the stored movement, so the delete
							// carries the stored Id and values of that component row.
							bbsStockHareketBilesen.Id = bbsStockHareket.Id;
							bbsStockHareketBilesen.IslemId = bbsStockHareket.IslemId;
							bbsStockHareketBilesen.IslemTipiId = bbsStockHareket.IslemTipiId;
							bbsStockHareketBilesen.IslemDetayId = bbsStockHareket.IslemDetayId;
							bbsStockHareketBilesen.BirimId = bbsStockHareket.BirimId;
							bbsStockHareketBilesen.Miktar = bbsStockHareket.Miktar;
							bbsStockHareketBilesen.Miktar2 = bbsStockHareket.Miktar2;
							bbsStockHareketBilesen.StockId = bbsStockHareket.StockId;
							bbsStockHareketBilesen.TescilTarih = bbsStockHareket.TescilTarih;
							bbsStockHareketBilesen.UyeId = bbsStockHareket.UyeId;
							bbsStockHareketBilesen.IslemNo = bbsStockHareket.IslemNo;
							bbsStockHareketBilesen.Aciklama = bbsStockHareket.Aciklama;
							bbsStockHareketBilesen.Tip = bbsStockHareket.Tip;
							bbsStockHareketBilesen.Bilesen = bbsStockHareket.Bilesen;
							bbsStockHareketBilesen.AyDonem = bbsStockHareket.AyDonem;
							bbsStockHareketBilesen.YilDonem = bbsStockHareket.YilDonem;
							bbsStockHareketBilesen.MahsulYili = bbsStockHareket.MahsulYili;
							bbsStockHareketBilesen.StockTipGrupId = bbsStockHareket.StockTipGrupId;

                            bbsStockHareketBilesen.SetTokenForDelete(tokenInfo);

							transactions.Add(new TSqlExec()
							{
								Command = DatabaseCommandHelper.TakeDeleteCommand(bbsStockHareketBilesen),
								Item = bbsStockHareketBilesen
							});
						}
					}
				}

				// The detail's main "G" movement is matched without a Bilesen condition. Only its
				// Id comes from the stored row; the other fields are rebuilt from tentity and
				// masterinfo.
				BBSStockHareket bbsStockHareketR = await dbcontext.FirstAsync<BBSStockHareket>(new { IslemDetayId = tentity.Id, IslemTipiId = Convert.ToInt32(StokHareketTipler.TescilBeyanname), Tip = "G", IslemId = tentity.BeyannameId });
				if (bbsStockHareketR != null)
				{

					BBSStockHareket bbsStockHareket = new BBSStockHareket();

					bbsStockHareket.Id = bbsStockHareketR.Id;
					bbsStockHareket.IslemId = tentity.BeyannameId;
					bbsStockHareket.IslemTipiId = Convert.ToInt32(StokHareketTipler.TescilBeyanname);
					bbsStockHareket.IslemDetayId = tentity.Id;
					bbsStockHareket.BirimId = tentity.BirimId;
					bbsStockHareket.Miktar = tentity.Miktar;
					// A null Adet is written as 0.
					bbsStockHareket.Miktar2 = tentity.Adet??0M;
					bbsStockHareket.StockId = tentity.UrunId;
					bbsStockHareket.TescilTarih = masterinfo.TescilTarihi;
					bbsStockHareket.FaturaTarih = tentity.FatMusTarih;
					bbsStockHareket.MahsulYili = tentity.MahsulYili;

					bbsStockHareket.IslemNo = masterinfo.TescilNo.ToString();
					bbsStockHareket.Tip = "G";

                    bbsStockHareket.SetTokenForDelete(tokenInfo);

					transactions.Add(new TSqlExec()
					{
						Command = DatabaseCommandHelper.TakeDeleteCommand(bbsStockHareket),
						Item = bbsStockHareket
					});
				}


				// The "C" movement gets the same rebuild as the "G" one, keyed by its own stored
				// Id.
				BBSStockHareket bbsStockHareketC = await dbcontext.FirstAsync<BBSStockHareket>(new { IslemDetayId = tentity.Id, IslemTipiId = Convert.ToInt32(StokHareketTipler.TescilBeyanname), Tip = "C", IslemId = tentity.BeyannameId });
				if (bbsStockHareketC != null)
				{

					BBSStockHareket bbsStockHareket = new BBSStockHareket();

					bbsStockHareket.Id = bbsStockHareketC.Id;
					bbsStockHareket.IslemId = tentity.BeyannameId;
					bbsStockHareket.IslemTipiId = Convert.ToInt32(StokHareketTipler.TescilBeyanname);
					bbsStockHareket.IslemDetayId = tentity.Id;
					bbsStockHareket.BirimId = tentity.BirimId;
					bbsStockHareket.Miktar = tentity.Miktar;
					bbsStockHareket.Miktar2 = tentity.Adet??0M;
					bbsStockHareket.StockId = tentity.UrunId;
					bbsStockHareket.TescilTarih = masterinfo.TescilTarihi;
					bbsStockHareket.FaturaTarih = tentity.FatMusTarih;

					bbsStockHareket.IslemNo = masterinfo.TescilNo.ToString();
					bbsStockHareket.MahsulYili = tentity.MahsulYili;
					bbsStockHareket.Tip = "G";

                    bbsStockHareket.SetTokenForDelete(tokenInfo);

					transactions.Add(new TSqlExec()
					{
						Command = DatabaseCommandHelper.TakeDeleteCommand(bbsStockHareket),
						Item = bbsStockHareket
					});
				}

				// The debit entry is matched on IslemId equal to the detail's Id.
				BBSUyeHareket bbsUyeHareket = await dbcontext.FirstAsync<BBSUyeHareket>(new { IslemId = tentity.Id, IslemTipiId = Convert.ToInt32(Tipler.Borclandirma) });
				if (bbsUyeHareket != null)
				{
					// The object is built from masterinfo and the detail's Stopaj. Its Id is then
					// replaced by the stored entry's Id, so the delete targets that row.
					BBSUyeHareket bbsUyeHareket2 = TransactionExtention.bBSUyeHareketGetirStopaj(masterinfo, Tipler.Borclandirma, tentity.Stopaj, tentity.FatMusTarih, tentity.Id, 0L);
                    bbsUyeHareket2.SetTokenForDelete(tokenInfo);

					bbsUyeHareket2.Id = bbsUyeHareket.Id;

                    transactions.Add(new TSqlExec()
					{
						Command = DatabaseCommandHelper.TakeDeleteCommand(bbsUyeHareket2),
						Item = bbsUyeHareket2
					});
				}
			}
            // This is the empty list when the detail was not found in storage.
            return transactions;
        }

		/// <summary>
		/// Returns an empty list when no TescilDevir with tentity.Id is stored. Otherwise it adds
		/// deletes for the "Z" and "S" Devir movements that exist, and for the Borclandirma and
		/// Borclandirma2 debit entries when the Borclandirma one exists.
		/// </summary>
		public static async Task<List<TSqlExec>> DeleteBBSClearDevir<Tentity>(this Tentity tentity, TokenInfo tokenInfo, TSqlContext dbcontext) where Tentity : TescilDevir
		{

			List<TSqlExec> transactions = new List<TSqlExec>();

			TescilDevir devir = await dbcontext.FirstAsync<TescilDevir>(new { tentity.Id });
			if (devir == null)
				return transactions;

			// The "Z" movement is deleted as it was loaded, with all its stored values.
			BBSStockHareket uyeStockHareket = await dbcontext.FirstAsync<BBSStockHareket>(new { IslemDetayId = tentity.Id, IslemTipiId = Convert.ToInt32(StokHareketTipler.Devir), Tip = "Z" });


			if (uyeStockHareket != null)
			{
                uyeStockHareket.SetTokenForDelete(tokenInfo);
                transactions.Add(new TSqlExec() {  Command = DatabaseCommandHelper.TakeDeleteCommand(uyeStockHareket), Item = uyeStockHareket });
			}

			BBSStockHareket uyeStockHareket2 = await dbcontext.FirstAsync<BBSStockHareket>(new { IslemDetayId = tentity.Id, IslemTipiId = Convert.ToInt32(StokHareketTipler.Devir), Tip = "S" });


			if (uyeStockHareket2 != null)
			{
				// For the "S" movement only the stored Id is carried over into an otherwise empty
				// object.
				BBSStockHareket uyeStockHareket3 = new BBSStockHareket();
				uyeStockHareket3.Id = uyeStockHareket2.Id;

                uyeStockHareket3.SetTokenForDelete(tokenInfo);

                transactions.Add(new TSqlExec() { Command = DatabaseCommandHelper.TakeDeleteCommand(uyeStockHareket3), Item = uyeStockHareket3 });
			}
            
			// Both debit deletes depend on this Borclandirma entry. Without it, no Borclandirma2
			// delete is added either, even if such an entry is stored.
			BBSUyeHareket bbsUyeHareket = await dbcontext.FirstAsync<BBSUyeHareket>(new { IslemDetayId = tentity.Id, IslemTipiId = Convert.ToInt32(Tipler.Borclandirma) });

			if (bbsUyeHareket != null)
			{
				// This one is built from the stored entry's Miktar, TahakkukTarih and IslemDetayId
				// rather than from tentity.
				BBSUyeHareket bbsUyeHareket2 = TransactionExtention.bBSUyeHareketGetirStopaj1(tentity, Tipler.Borclandirma, bbsUyeHareket.Miktar, bbsUyeHareket.TahakkukTarih, bbsUyeHareket.IslemDetayId, 0L);


				// Requires tentity to be a TescilDevirCikan with Stopaj and IslemTarih set.
				// Otherwise the cast or a .Value call throws before any debit command is added.
				BBSUyeHareket bbsUyeHareket3 = TransactionExtention.bBSUyeHareketGetirStopaj2((TescilDevirCikan)(object)tentity, Tipler.Borclandirma2,  tentity.Stopaj.Value, tentity.IslemTarih.Value, tentity.Id, 0L);

                bbsUyeHareket2.SetTokenForDelete(tokenInfo);


				bbsUyeHareket3.SetTokenForDelete(tokenInfo);

				// Each debit object gets the Id of its own stored entry; a missing Borclandirma2
				// entry leaves Id 0, whose delete removes nothing.
				bbsUyeHareket2.Id = bbsUyeHareket.Id;

                bbsUyeHareket3.Id = (await dbcontext.FirstAsync<BBSUyeHareket>(new { IslemDetayId = tentity.Id, IslemTipiId = Convert.ToInt32(Tipler.Borclandirma2) }))?.Id ?? 0;

                // The Borclandirma delete is added before the Borclandirma2 one, both after the
                // stock movement deletes.
                transactions.Add(new TSqlExec()
				{
					Command = DatabaseCommandHelper.TakeDeleteCommand(bbsUyeHareket2),
					Item = bbsUyeHareket2
				});


				transactions.Add(new TSqlExec()
				{
					Command = DatabaseCommandHelper.TakeDeleteCommand(bbsUyeHareket3),
					Item = bbsUyeHareket3
				});
			}
            
            return transactions;
		}


		

	}
}
