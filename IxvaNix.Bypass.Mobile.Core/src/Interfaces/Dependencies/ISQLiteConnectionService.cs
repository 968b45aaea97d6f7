/*
 * Supplies an async SQLite connection and can delete a table by name.
 */
using SQLite;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies
{
    public interface ISQLiteConnectionService
    {
        SQLiteAsyncConnection GetAsyncConnection();

        void DeleteSQLiteTable(string tableName);
    }
}
