/*
 * A stock definition; an SaNtcId of 2 keeps continuation movements on account.
 */
namespace Alpha.UyeYonetim.Model.ContextModel
{
    /// <summary>A stock definition.</summary>
    public class BBSStockTanim
    {
        public int? SaNtcId { get; set; }
    }
}
