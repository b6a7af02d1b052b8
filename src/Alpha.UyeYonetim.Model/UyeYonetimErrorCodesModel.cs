namespace Alpha.UyeYonetim.Model
{
    /// <summary>
    /// The error codes of the membership module: 9000, the declaration header is missing; 9001,
    /// the registration type is not found.
    /// </summary>
    public class UyeYonetimErrorCodesModel
    {
    }
}
