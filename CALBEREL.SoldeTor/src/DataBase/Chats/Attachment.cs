/*
 * Row type for a SQLite table holding attachment data keyed by string id.
 */
using System;
using SQLite;

namespace CALBEREL.SoldeTor.DataBase.Chats
{
    public class Attachment
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string Data { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
