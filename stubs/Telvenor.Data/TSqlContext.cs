// Stand-in for the outside Telvenor data framework. The real TSqlContext runs on Microsoft SQL
// Server; this one works on the SQLite connection of the DbContext it is given, through Dapper,
// and turns the little SQL Server dialect the callers use into SQLite.
using System.Data;
using System.Data.Common;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Dapper;
using Microsoft.EntityFrameworkCore;

namespace Telvenor.Data
{
    public class TSqlContext
    {
        readonly DbContext context;

        public TSqlContext(DbContext context)
        {
            this.context = context;
        }

        DbConnection Connection
        {
            get
            {
                var connection = context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return connection;
            }
        }

        /// <summary>The first row of T's table that matches the filter object, or null.</summary>
        public async Task<T> FirstAsync<T>(object filter) => (await Select<T>(filter)).FirstOrDefault();

        /// <summary>The row of T's table with the given Id, or null.</summary>
        public Task<T> GetById<T>(params object[] keys) =>
            QueryFirstOrDefaultAsync<T>($"SELECT * FROM {DatabaseCommandHelper.TableName(typeof(T))} WHERE Id = @Id", new { Id = keys[0] });

        public async Task<IQueryable<T>> GetAllAsQueryable<T>(Expression<Func<T, bool>> predicate) =>
            (await Select<T>(null)).AsQueryable().Where(predicate);

        public async Task<IQueryable<T>> GetAllAsQueryable<T>(object filter) => (await Select<T>(filter)).AsQueryable();

        /// <summary>The first matching row of a row type read by value, or null when none matches.</summary>
        public async Task<T?> GetByQueryable<T>(object filter) where T : struct
        {
            var rows = await Select<T>(filter);
            return rows.Any() ? rows.First() : null;
        }

        public Task<IEnumerable<T>> Listele<T>(object filter) => Select<T>(filter);

        /// <summary>The rows of the given SQL; a null sql lists T's table.</summary>
        public Task<IEnumerable<T>> Listele<T>(string sql, object param = null) =>
            sql == null ? Select<T>(null) : QueryAsync<T>(sql, param);

        public Task<IEnumerable<T>> QueryAsync<T>(string sql, object param = null) => Connection.QueryAsync<T>(ToSqlite(sql), param);

        public Task<T> QueryFirstAsync<T>(string sql, object param = null) => Connection.QueryFirstAsync<T>(ToSqlite(sql), param);

        public Task<T> QueryFirstOrDefaultAsync<T>(string sql, object param = null) => Connection.QueryFirstOrDefaultAsync<T>(ToSqlite(sql), param);

        /// <summary>
        /// Runs the list in order inside one transaction; any failure rolls the whole list back.
        /// Each command's parameters are bound from its Item, and after a command with SqlOut the
        /// row's Id (the new Id after an insert, the Item's Id otherwise) is bound as
        /// @OutParamName for the commands after it. Returns the number of rows affected.
        /// </summary>
        /// <param name="affectEveryCommand">When true, a command that affects no row fails the list.</param>
        public async Task<int> ExecuteAsync(List<TSqlExec> execs, bool affectEveryCommand)
        {
            var connection = Connection;
            using var transaction = connection.BeginTransaction();
            var outParams = new Dictionary<string, object>();
            int total = 0;
            foreach (var exec in execs)
            {
                var parameters = new DynamicParameters();
                if (exec.Item != null)
                    foreach (var property in DatabaseCommandHelper.ColumnProperties(exec.Item.GetType()))
                        parameters.Add(property.Name, property.GetValue(exec.Item));
                foreach (var outParam in outParams)
                    parameters.Add(outParam.Key, outParam.Value);

                int affected = await connection.ExecuteAsync(ToSqlite(exec.Command), parameters, transaction);
                if (affectEveryCommand && affected == 0)
                    throw new InvalidOperationException("No row affected: " + exec.Command);
                total += affected;

                if (exec.SqlOut != null)
                    outParams[exec.SqlOut.OutParamName] = exec.Command.TrimStart().StartsWith("INSERT", StringComparison.OrdinalIgnoreCase)
                        ? await connection.ExecuteScalarAsync<long>("SELECT last_insert_rowid()", transaction: transaction)
                        : exec.Item.GetType().GetProperty("Id").GetValue(exec.Item);
            }
            transaction.Commit();
            return total;
        }

        /// <summary>
        /// T's table, narrowed by the filter object: each non-null property that names a column of
        /// the table is an equality condition.
        /// </summary>
        async Task<IEnumerable<T>> Select<T>(object filter)
        {
            string table = DatabaseCommandHelper.TableName(typeof(T));
            var parameters = new DynamicParameters();
            var conditions = new List<string>();
            if (filter != null)
            {
                var columns = (await Connection.QueryAsync<string>($"SELECT name FROM pragma_table_info('{table}')")).ToHashSet();
                foreach (var property in filter.GetType().GetProperties())
                {
                    var value = property.GetValue(filter);
                    if (value == null || !columns.Contains(property.Name))
                        continue;
                    conditions.Add($"{property.Name} = @{property.Name}");
                    parameters.Add(property.Name, value);
                }
            }
            string where = conditions.Count == 0 ? "" : " WHERE " + string.Join(" AND ", conditions);
            return await Connection.QueryAsync<T>($"SELECT * FROM {table}{where} ORDER BY Id", parameters);
        }

        /// <summary>
        /// The SQL Server dialect that the callers use, in SQLite: dbo. prefixes, TOP n, ISNULL(,
        /// LEN( and string concatenation with + after a literal.
        /// </summary>
        static string ToSqlite(string sql)
        {
            sql = sql.Replace("dbo.", "");
            sql = Regex.Replace(sql, @"\bISNULL\(", "IFNULL(", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            sql = Regex.Replace(sql, @"\bLEN\(", "LENGTH(", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            sql = Regex.Replace(sql, @"('(?:[^']|'')*')\s*\+", "$1 || ");
            Match top;
            while ((top = Regex.Match(sql, @"\bSELECT\s+TOP\s+(\d+)\s+", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)).Success)
            {
                // The LIMIT goes where this SELECT ends: its closing parenthesis, or the end.
                int end = top.Index + top.Length, depth = 0;
                for (; end < sql.Length && (sql[end] != ')' || depth > 0); end++)
                    depth += sql[end] == '(' ? 1 : sql[end] == ')' ? -1 : 0;
                sql = sql[..top.Index] + "SELECT " + sql[(top.Index + top.Length)..end] + " LIMIT " + top.Groups[1].Value + sql[end..];
            }
            return sql;
        }
    }
}
