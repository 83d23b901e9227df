// Stand-in for the game's server: its copy of the data tables (the ids and numbers of ps3.sql), in an in-memory database.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace GameServer
{
    public static class Tables
    {
        static SqliteConnection connection;
        static readonly object tableLock = new object();

        // one dictionary a row, column name to value (a NULL column is left out)
        public static List<Dictionary<string, object>> query(string sql)
        {
            lock (tableLock)
            {
                if (connection == null)
                {
                    connection = new SqliteConnection("Data Source=:memory:");
                    connection.Open();
                    using (SqliteCommand load = connection.CreateCommand())
                    {
                        load.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", "StreamingAssets", "ps3.sql"));
                        load.ExecuteNonQuery();
                    }
                }
                List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Dictionary<string, object> row = new Dictionary<string, object>();
                            for (int i = 0; i < reader.FieldCount; i++)
                                if (!reader.IsDBNull(i))
                                    row[reader.GetName(i)] = reader.GetValue(i);
                            rows.Add(row);
                        }
                    }
                }
                return rows;
            }
        }
    }
}
