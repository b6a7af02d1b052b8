/*
 * Test fixture that builds an in-memory SQLite database from Schema.sql and shares its one open
 * connection with a TSqlContext. Tests seed rows with Ekle, run batches with Calistir, then check
 * results with Satirlar and Say.
 */
using System.Globalization;
using Alpha.UyeYonetim.Context;
using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Telvenor.Data;
using Telvenor.Model.General;

namespace Alpha.UyeYonetim.Context.Tests
{
    /// <summary>An in-memory database made from src/Schema.sql, as the library's callers open it.</summary>
    public sealed class Veritabani : IDisposable
    {
        public SqliteConnection Baglanti { get; }
        public TSqlContext Context { get; }
        public TokenInfo Token { get; } = new TokenInfo { KullaniciAdi = "test" };

        public Veritabani()
        {
            // Makes culture-dependent formatting and casing in the tests follow tr-TR rules.
            CultureInfo.CurrentCulture = new CultureInfo("tr-TR");
            Baglanti = new SqliteConnection("Data Source=:memory:");
            // An in-memory SQLite database lives only while its connection stays open, so Dispose
            // discards all data.
            Baglanti.Open();
            Baglanti.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")));
            Context = new TSqlContext(new AlphaUyeYonetimDatabaseContext(
                new DbContextOptionsBuilder<AlphaUyeYonetimDatabaseContext>().UseSqlite(Baglanti).Options));
        }

        /// <summary>Inserts a reference row and returns its Id.</summary>
        public long Ekle(string tablo, object satir)
        {
            // For example, new { Ad = "x", Kod = 1 } gives INSERT INTO t (Ad, Kod) VALUES (@Ad,
            // @Kod), with Dapper filling each parameter from the same-named property.
            var kolonlar = satir.GetType().GetProperties().Select(x => x.Name).ToList();
            return Baglanti.ExecuteScalar<long>(
                $"INSERT INTO {tablo} ({string.Join(", ", kolonlar)}) VALUES ({string.Join(", ", kolonlar.Select(x => "@" + x))}); SELECT last_insert_rowid()", satir);
        }

        public List<T> Satirlar<T>(string sql, object param = null) => Baglanti.Query<T>(sql, param).ToList();

        public long Say(string sql, object param = null) => Baglanti.ExecuteScalar<long>(sql, param);

        /// <summary>
        /// Flattens all lists into one batch, keeping argument order.
        /// </summary>
        public Task Calistir(params List<TSqlExec>[] listeler) => Context.ExecuteAsync(listeler.SelectMany(x => x).ToList(), false);

        public void Dispose() => Baglanti.Dispose();
    }
}
