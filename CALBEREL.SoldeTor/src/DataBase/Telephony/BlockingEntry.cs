/*
 * Defines a SQLite table row that keeps one timestamp per phone number, which is the primary key.
 */
using System;
using SQLite;

namespace CALBEREL.SoldeTor.DataBase.Telephony
{
    public class BlockingEntry
    {
        #region Set/Get
        [PrimaryKey]
        public long PhoneNumber { get; set; }

        public DateTime TimeStamp { get; set; }
        #endregion
    }
}
