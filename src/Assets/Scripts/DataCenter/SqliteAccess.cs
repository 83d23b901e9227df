// The game's data tables: one SQLite database per language, built from StreamingAssets/<name>.sql.
using System.IO;
using Microsoft.Data.Sqlite;
using UnityEngine;

public class SqliteAccess
{
    public delegate void findField(string name, object value, bool readTheEnd);

    private SqliteConnection connection;

    private SqliteAccess(string path)
    {
        connection = new SqliteConnection("Data Source=" + path + ";Pooling=False");
        connection.Open();
    }

    //<persistentDataPath>/<name>.db, built again from the script when it is missing or older than the script
    public static SqliteAccess loadDB(string name)
    {
        string path = Path.Combine(Application.persistentDataPath, name + ".db");
        string script = Path.Combine(Application.streamingAssetsPath, name + ".sql");
        if (!File.Exists(path) || File.GetLastWriteTimeUtc(path) < File.GetLastWriteTimeUtc(script))
        {
            // The script runs into a separate temp file that is moved over the .db only after it
            // succeeds, so a failed build never leaves a half-built .db newer than the script,
            // which would then never be rebuilt.
            string temp = path + ".tmp";
            // Clears a temp file left by an earlier failed build. File.Delete does nothing when
            // the file is absent.
            File.Delete(temp);
            SqliteAccess building = new SqliteAccess(temp);
            try
            {
                building.run(File.ReadAllText(script));
            }
            finally
            {
                // The connection has to be closed before the move. Pooling=False makes Dispose
                // release the file.
                building.close();
            }
            File.Move(temp, path, true);
        }
        return new SqliteAccess(path);
    }

    void run(string sql)
    {
        using (SqliteCommand command = connection.CreateCommand())
        {
            command.CommandText = sql;
            command.ExecuteNonQuery();
        }
    }

    //once per column of a row (a NULL column is left out), then once with readTheEnd after the row
    public void execute(string sql, findField callback)
    {
        using (SqliteCommand command = connection.CreateCommand())
        {
            command.CommandText = sql;
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        if (!reader.IsDBNull(i))
                        {
                            callback(reader.GetName(i), reader.GetValue(i), false);
                        }
                    }
                    // Sent for every row, even one whose columns are all NULL. Name and value are
                    // null on this call.
                    callback(null, null, true);
                }
            }
        }
    }

    public void close()
    {
        connection.Dispose();
    }
}
