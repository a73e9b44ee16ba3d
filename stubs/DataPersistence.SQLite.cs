// Stand-in for the maker's Braroro.Elvovia.Libs.DataPersistence.SQLite (served by no registry), over Microsoft.Data.Sqlite:
// a table per registered type in the file of the "SQLite" connection string, each whole entity stored as JSON under its keys.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Braroro.Elvovia.Libs.DataPersistence.SQLite
{
    public static class SQLiteExtensions
    {
        public static void UseDataPersistenceSQLite(this DependencyFactoryBase factory, Action<SQLiteContext> configure)
            => configure(new SQLiteContext(factory.Services));
    }

    public class SQLiteContext
    {
        internal static readonly object Sync = new object();

        private readonly IServiceCollection services;

        public SQLiteContext(IServiceCollection services) => this.services = services;

        public SQLiteRepository<T> RegisterRepository<T>()
        {
            var repository = new SQLiteRepository<T>();
            this.services.AddSingleton<IRepository<T>>(sp => repository.Open(sp.GetRequiredService<IConfiguration>().GetConnectionString("SQLite")));
            return repository;
        }
    }

    public class SQLiteRepository<T> : IRepository<T>
    {
        private readonly string table = typeof(T).Name;
        private Func<T, object>[] keys = Array.Empty<Func<T, object>>();
        private string connectionString;

        public SQLiteRepository<T> AddKeys(params Func<T, object>[] keys)
        {
            this.keys = keys;
            return this;
        }

        /// <summary>The whole entity is stored, so a listed property needs no column of its own.</summary>
        public SQLiteRepository<T> AddProperties(params Func<T, object>[] properties) => this;

        public T[] GetAll() => this.GetAll(item => true);

        public T[] GetAll(Func<T, bool> predicate)
        {
            lock (SQLiteContext.Sync)
            {
                return this.Read().Select(row => row.Item).Where(predicate).ToArray();
            }
        }

        public void AddRange(IEnumerable<T> items) => this.Write(items.ToArray(), Array.Empty<string>());

        public Task AddRangeAsync(IEnumerable<T> items) => Task.Run(() => this.AddRange(items));

        public void Update(IEnumerable<T> items) => this.AddRange(items);

        public Task UpdateAsync(IEnumerable<T> items) => this.AddRangeAsync(items);

        public void Delete(Func<T, bool> predicate) => this.Extract(predicate);

        public T[] Extract(Func<T, bool> predicate)
        {
            lock (SQLiteContext.Sync)
            {
                var rows = this.Read().Where(row => predicate(row.Item)).ToArray();
                this.Write(Array.Empty<T>(), rows.Select(row => row.Key));
                return rows.Select(row => row.Item).ToArray();
            }
        }

        public T GetOrAdd(object[] keys, Func<T> create)
        {
            lock (SQLiteContext.Sync)
            {
                var key = string.Join("|", keys);
                var row = this.Read().FirstOrDefault(r => r.Key == key);
                if (row.Key != null)
                {
                    return row.Item;
                }

                var item = create();
                this.AddRange(new[] { item });
                return item;
            }
        }

        public void AddOrUpdate(object[] keys, Func<T> create, Action<T> update)
        {
            lock (SQLiteContext.Sync)
            {
                var added = false;
                var item = this.GetOrAdd(keys, () =>
                {
                    added = true;
                    return create();
                });
                if (!added)
                {
                    update(item);
                    this.AddRange(new[] { item });
                }
            }
        }

        internal SQLiteRepository<T> Open(string connectionString)
        {
            this.connectionString = connectionString;
            using var connection = this.Connect();
            Run(connection, $"CREATE TABLE IF NOT EXISTS {this.table} (Key TEXT PRIMARY KEY, Data TEXT NOT NULL)", null, null);
            return this;
        }

        private SqliteConnection Connect()
        {
            var connection = new SqliteConnection(this.connectionString);
            connection.Open();
            return connection;
        }

        private List<(string Key, T Item)> Read()
        {
            var rows = new List<(string, T)>();
            using var connection = this.Connect();
            using var command = connection.CreateCommand();
            command.CommandText = $"SELECT Key, Data FROM {this.table}";
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                rows.Add((reader.GetString(0), JsonSerializer.Deserialize<T>(reader.GetString(1))));
            }

            return rows;
        }

        private void Write(T[] items, IEnumerable<string> deletedKeys)
        {
            lock (SQLiteContext.Sync)
            {
                using var connection = this.Connect();
                using var transaction = connection.BeginTransaction();
                foreach (var key in deletedKeys)
                {
                    Run(connection, $"DELETE FROM {this.table} WHERE Key = $key", key, null);
                }

                foreach (var item in items)
                {
                    Run(connection, $"INSERT OR REPLACE INTO {this.table} (Key, Data) VALUES ($key, $data)",
                        string.Join("|", this.keys.Select(k => k(item))), JsonSerializer.Serialize(item));
                }

                transaction.Commit();
            }
        }

        private static void Run(SqliteConnection connection, string sql, string key, string data)
        {
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            command.Parameters.AddWithValue("$key", (object)key ?? DBNull.Value);
            command.Parameters.AddWithValue("$data", (object)data ?? DBNull.Value);
            command.ExecuteNonQuery();
        }
    }
}
