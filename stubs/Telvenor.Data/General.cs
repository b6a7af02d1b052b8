// Stand-in for the outside Telvenor framework's shared model: the user token, the audit interface
// of every entity and the framework's general constants.
namespace Telvenor.Model.General
{
    /// <summary>The user on whose behalf a command list is built.</summary>
    public class TokenInfo
    {
        public string KullaniciAdi { get; set; }
    }

    /// <summary>The audit columns that every saved entity carries.</summary>
    public interface IModelCoreBase
    {
        string EkleyenKullanici { get; set; }
        DateTime? EklemeTarihi { get; set; }
        string GuncelleyenKullanici { get; set; }
        DateTime? GuncellemeTarihi { get; set; }
    }

    public static class General
    {
        public const int ParamHayir = 0;
        public const int ParamEvet = 1;

        public enum StokSicilTur
        {
            GercekKisi = 1
        }
    }
}

namespace Telvenor.Exceptions
{
    /// <summary>A business error; TCodes is the model that names the module's error codes.</summary>
    public class TelvenorException<TCodes> : Exception
    {
        public int Code { get; }

        public TelvenorException(int code, params object[] args)
            : base(typeof(TCodes).Name + " " + code + (args.Length == 0 ? "" : ": " + string.Join(", ", args)))
        {
            Code = code;
        }
    }
}
