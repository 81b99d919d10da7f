/*
 * Stores attachment data as strings keyed by id in a SQLite file named Attachments.db under the
 * local application data folder. All access goes through one shared instance, built when the class
 * is first used. The constructor creates the Attachment table if it is missing; reads, upserts and
 * deletes then run on the inherited Connection. Every member catches its own exceptions. GetData,
 * InsertOrUpdateAttachment and Invalidate log them, while TruncateAttachments drops them silently.
 * Each upsert stamps the row with the current UTC time, and truncation uses that time to keep the
 * newest rows.
 */
using System;
using System.IO;
using System.Linq;
using CALBEREL.SoldeTor.Logging;


namespace CALBEREL.SoldeTor.DataBase.Chats
{
    public class Attachments : DataBase, IAttachments
    {
        private static readonly IAttachments instance =
            new Attachments(
                    System.IO.Path.Combine(
                        System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), 
                        "Attachments.db"
                    )
                );

        private Attachments(string path)
            : base(path)
        {
            try
            {
                // An empty column list from GetTableInfo means the table does not exist, so an
                // existing table is kept as is.
                if (Connection.GetTableInfo(nameof(Attachment)).Count.Equals(0))
                    Connection.CreateTable<Attachment>();
            }
            catch(Exception exception)
            {
                LogUncategorized.Instance.Write
                (
                    () => "Attachments: failed to init database",
                    exception
                );
            }
        }

        public static IAttachments Instance => instance;

        public string GetData(string id)
        {
            try
            {
                Attachment attachment;
                // Returns the Data of the first row whose Id matches.
                if ((attachment = Connection.Table<Attachment>().Where(j => j.Id.Equals(id)).FirstOrDefault()) != null)
                    return attachment.Data;
            }
            catch(Exception exception)
            {
                LogUncategorized.Instance.Write
                (
                    () => $"{nameof(Attachments)}.{nameof(GetData)}: failed to get attachment data. id = [{id}]",
                    exception
                );
            }
            // Reached both when no row matches and after a logged failure, so callers get null in
            // either case.
            return null;
        }

        public void InsertOrUpdateAttachment(string id, string data)
        {
            try
            {
                // Replacing by primary key lets a repeated id overwrite the old data and refresh
                // its TimeStamp.
                Connection.InsertOrReplace(new Attachment { Id = id, Data = data, TimeStamp = DateTime.UtcNow });
            }
            catch(Exception exception)
            {
                LogUncategorized.Instance.Write
                (
                    () => $"{nameof(Attachments)}.{nameof(InsertOrUpdateAttachment)}: failed to insert or update attachment data. id = [{id}], data = [{data}]",
                    exception
                );
            }
        }

        public void Invalidate()
        {
            try
            {
                Connection.DeleteAll<Attachment>();
            }
            catch(Exception exception)
            {
                LogUncategorized.Instance.Write
                (
                    () => $"{nameof(Attachments)}.{nameof(Invalidate)}: failed to invalidate attachment data",
                    exception
                );
            }
        }

        public void TruncateAttachments()
        {
            try
            {
                int top = CALBEREL.SoldeTor.Base.DataBase.MAXIMUM_NUMBER_OF_ATTACHMENTS;
                // Keeps the newest `top` rows by deleting anything older than the oldest of them.
                // For example, with top = 3 and timestamps 1 to 5, the inner query picks 5, 4 and
                // 3, MIN is 3, and rows 1 and 2 go. Rows that tie the boundary time all stay. When
                // there are fewer than `top` rows, nothing is deleted.
                Connection.Execute($"DELETE FROM \"{nameof(Attachment)}\" WHERE \"TimeStamp\" < (SELECT MIN(\"TimeStamp\") FROM (SELECT \"TimeStamp\" FROM \"{nameof(Attachment)}\" ORDER BY \"TimeStamp\" DESC LIMIT {top}))");
            }
            catch { }
        }
    }
}
