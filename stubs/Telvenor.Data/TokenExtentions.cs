// Stand-in for the outside Telvenor data framework: stamps who changed an entity, and when.
using Telvenor.Model.General;

namespace Telvenor.Data
{
    public static class TokenExtentions
    {
        public static void SetTokenForInsert(this IModelCoreBase entity, TokenInfo tokenInfo)
        {
            entity.EkleyenKullanici = tokenInfo?.KullaniciAdi;
            entity.EklemeTarihi = DateTime.Now;
        }

        public static void SetTokenForUpdate(this IModelCoreBase entity, TokenInfo tokenInfo)
        {
            entity.GuncelleyenKullanici = tokenInfo?.KullaniciAdi;
            entity.GuncellemeTarihi = DateTime.Now;
        }

        /// <summary>A deleted row keeps no stamp; the entity records who removed it, and when.</summary>
        public static void SetTokenForDelete(this IModelCoreBase entity, TokenInfo tokenInfo) => SetTokenForUpdate(entity, tokenInfo);
    }
}
