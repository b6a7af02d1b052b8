namespace Alpha.UyeYonetim.Model
{
    /// <summary>The error codes of the membership module.</summary>
    public class UyeYonetimErrorCodesModel
    {
        /// <summary>The declaration header is missing.</summary>
        public const int BeyannameYok = 9000;

        /// <summary>The registration type is not found.</summary>
        public const int TescilTipiYok = 9001;
    }
}
