using System;
using CALBEREL.SoldeTor.Services.Data;
using SQLite;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.DataBase.Contacts.Tables
{
    // SQLite database table: one cache status per contact source type
    internal class CacheStatusItem
    {
        [PrimaryKey]
        public ContactLite.SourceType Source { get; set; }
        public string SourceName { get; set; }
        public DateTime TimeStamp { get; set; }

        public CacheStatus ToCacheStatus() => new CacheStatus(SourceName, TimeStamp);
    }
}
