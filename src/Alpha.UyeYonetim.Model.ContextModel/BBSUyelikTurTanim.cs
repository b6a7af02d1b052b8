/*
 * A membership type holding a single integer switch.
 */
namespace Alpha.UyeYonetim.Model.ContextModel
{
    /// <summary>A membership type.</summary>
    public class BBSUyelikTurTanim
    {
        public int swaidatistanaziclenecek { get; set; }
    }
}
