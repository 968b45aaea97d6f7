/*
 * Stores one named string setting as a SQLite row, scoped either to a username or to all users.
 */
using System;
using SQLite;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class AppSetting
    {
        public AppSetting() { }

        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int Id { get; set; }

        [MaxLength(64)]
        public string Username { get; set; }

        [MaxLength(255)]
        public string Name { get; set; }

        [MaxLength(255)]
        public string Value { get; set; }

        /// <summary>
        /// Not stored in SQLite. A setting is global only when Username is the literal {ALLUSERS},
        /// and a null Username throws here.
        /// </summary>
        [Ignore]
        public bool IsGlobalSetting
        {
            get
            {
                return Username.Equals("{ALLUSERS}");
            }
        } 
    }
}
