using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Wallpaper.Maker.Commom;
using Wallpaper.Maker.Config;
using Wallpaper.Model;

namespace Wallpaper.Maker.Helper
{
    /// <summary>
    /// The app's database (PathHelper.DB): its settings, the wallpaper groups and the videos put
    /// into each group.
    /// </summary>
    public class DBHelper
    {
        /// <summary>
        /// Run on every Open; IF NOT EXISTS makes it harmless when the tables are already there.
        /// The (GroupId, Url) key keeps a URL once per group.
        /// </summary>
        private const string Schema =
            "CREATE TABLE IF NOT EXISTS Config (Name TEXT PRIMARY KEY, Value TEXT NOT NULL);" +
            "CREATE TABLE IF NOT EXISTS WallpaperGroup (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT NOT NULL);" +
            "CREATE TABLE IF NOT EXISTS GroupWallpaper (GroupId INTEGER NOT NULL, Url TEXT NOT NULL, PRIMARY KEY (GroupId, Url));";

        /// <summary>
        /// The settings object of type <typeparamref name="T"/> as last saved, or null when none
        /// was saved yet.
        /// </summary>
        public static T GetConfig<T>() where T : BaseConfig
        {
            using (var connection = Open())
            {
                // The key is the type's short name, so two settings types with the same name in
                // different namespaces share one row.
                var value = Command(connection, "SELECT Value FROM Config WHERE Name = $name", ("$name", typeof(T).Name)).ExecuteScalar();
                // ExecuteScalar gives null when no row matches, and null is returned then.
                return value is string json ? JsonConvert.DeserializeObject<T>(json) : null;
            }
        }

        /// <summary>Saves the settings object whole, in place of the one saved before.</summary>
        public static void UpdateConfig<T>(T config) where T : BaseConfig
        {
            using (var connection = Open())
            {
                // Name is the primary key, so this replaces the row saved before rather than
                // adding a second.
                Command(connection, "INSERT OR REPLACE INTO Config (Name, Value) VALUES ($name, $value)",
                    ("$name", typeof(T).Name), ("$value", JsonConvert.SerializeObject(config))).ExecuteNonQuery();
            }
        }

        /// <summary>Every group, in the order they were made.</summary>
        public static Task<List<WallpaperGroup>> LoadWallpaperGroups()
        {
            // Every call runs on the thread pool and opens its own connection; nothing is shared
            // between calls.
            return Task.Run(() =>
            {
                var groups = new List<WallpaperGroup>();
                using (var connection = Open())
                using (var reader = Command(connection, "SELECT Id, Name FROM WallpaperGroup ORDER BY Id").ExecuteReader())
                {
                    while (reader.Read())
                    {
                        groups.Add(new WallpaperGroup { Id = reader.GetInt64(0), Name = reader.GetString(1) });
                    }
                }
                return groups;
            });
        }

        /// <summary>Adds a group that has no Id yet; renames one that has.</summary>
        public static Task UpdateWallpaperGroup(WallpaperGroup group)
        {
            return Task.Run(() =>
            {
                using (var connection = Open())
                {
                    // AUTOINCREMENT ids start at 1, so an Id of 0 never names a stored group.
                    if (group.Id == 0)
                    {
                        // last_insert_rowid belongs to this connection, so it is this insert's id.
                        // SQLite integers come back as long.
                        group.Id = (long)Command(connection, "INSERT INTO WallpaperGroup (Name) VALUES ($name); SELECT last_insert_rowid();",
                            ("$name", group.Name)).ExecuteScalar();
                    }
                    else
                    {
                        // An Id with no row updates nothing, and no error is raised.
                        Command(connection, "UPDATE WallpaperGroup SET Name = $name WHERE Id = $id",
                            ("$name", group.Name), ("$id", group.Id)).ExecuteNonQuery();
                    }
                }
            });
        }

        /// <summary>Puts a video into a group; one already in it stays once.</summary>
        public static Task AddWallpaper(WallpaperGroup group, string url)
        {
            return Task.Run(() =>
            {
                using (var connection = Open())
                {
                    Command(connection, "INSERT OR IGNORE INTO GroupWallpaper (GroupId, Url) VALUES ($id, $url)",
                        ("$id", group.Id), ("$url", url)).ExecuteNonQuery();
                }
            });
        }

        /// <summary>The videos put into a group, in the order they were added.</summary>
        public static Task<List<Wallpapers>> LoadWallpaperList(WallpaperGroup group)
        {
            return Task.Run(() =>
            {
                var list = new List<Wallpapers>();
                using (var connection = Open())
                using (var reader = Command(connection, "SELECT Url FROM GroupWallpaper WHERE GroupId = $id ORDER BY rowid",
                    ("$id", group.Id)).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(new Wallpapers { Url = reader.GetString(0) });
                    }
                }
                return list;
            });
        }

        private static SqliteConnection Open()
        {
            // SQLite creates the file but not its folder.
            Directory.CreateDirectory(Path.GetDirectoryName(PathHelper.DB));
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = PathHelper.DB }.ToString());
            connection.Open();
            Command(connection, Schema).ExecuteNonQuery();
            return connection;
        }

        /// <summary>
        /// Values are bound by name and never spliced into the SQL text.
        /// </summary>
        private static SqliteCommand Command(SqliteConnection connection, string sql, params (string Name, object Value)[] values)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var value in values)
            {
                command.Parameters.AddWithValue(value.Name, value.Value);
            }
            return command;
        }
    }
}
