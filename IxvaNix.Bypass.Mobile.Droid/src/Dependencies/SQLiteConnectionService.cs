/*
 * Gives shared code an async sqlite-net connection to the app database file in the personal
 * folder, and deletes named files in that same folder.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using SQLite;
using System;
using System.IO;

[assembly: Xamarin.Forms.Dependency(typeof(IxvaNix.Bypass.Mobile.Droid.Dependencies.SQLiteConnectionService))]
namespace IxvaNix.Bypass.Mobile.Droid.Dependencies
{
    public class SQLiteConnectionService : ISQLiteConnectionService
    {
        private const string DATABASE_FILENAME = "IxvaNix.BypassMobile.db3";

        public SQLiteAsyncConnection GetAsyncConnection()
        {
            var path = GetDatabasePath();
            // Each call opens a new connection. The true argument makes sqlite-net store DateTime
            // values as ticks.
            return new SQLiteAsyncConnection(path, true);
        }

        public static string GetDatabasePath()
        {
            var docsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            return Path.Combine(docsPath, DATABASE_FILENAME);
        }

        public void DeleteSQLiteTable(string tableName)
        {
            var docsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // The name is treated as a file in the personal folder, not as a table inside the
            // database. A missing file is left alone.
            var path = Path.Combine(docsPath, tableName);
            var store = new Java.IO.File(path);
            if (store.Exists())
            {
                store.Delete();
            }
        }
    }
}
