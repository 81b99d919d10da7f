/*
 * Stores call identification entries and a list of blocked phone numbers in a SQLite file named
 * Telephony.db, reached through one static instance using synchronous calls on the shared
 * Connection. The constructor makes sure both tables exist and rebuilds the identification table
 * when it lacks the TimeStampServer column. Announcements are written through
 * InsertOrUpdateIdentificationEntries, whose string overload parses the numbers and forwards to
 * the array overload, and readers then get entries filtered by the CallTypeHasInterrupts age rule.
 * Writes run in a transaction that is rolled back on failure, and errors are logged and turned
 * into null or false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using CALBEREL.Atlas.PushNotifications.Client;
using CALBEREL.Atlas.PushNotifications.Dto;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Logging;
using SQLite;
using BaseTelephony = CALBEREL.SoldeTor.Base.Telephony;


namespace CALBEREL.SoldeTor.DataBase.Telephony
{
  public class Telephony : DataBase, ITelephony
  {
    private static readonly ITelephony instance;


    static Telephony()
    {
      instance = new Telephony(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Telephony.db"));
    }


    private Telephony(string path)
      : base(path)
    {
      try
      {
        // GetTableInfo returns no columns for a table that does not exist, which is how a missing
        // table is detected.
        if (Connection.GetTableInfo("BlockingEntry").Count.Equals(0))
        {
          Connection.CreateTable<BlockingEntry>();
        }

        if (Connection.GetTableInfo("IdentificationEntry").Count.Equals(0))
        {
          Connection.CreateTable<IdentificationEntry>();
        }
        else
        {
          List<SQLiteConnection.ColumnInfo> tableInfoIdentificationEntry;

          if ((tableInfoIdentificationEntry = Connection.GetTableInfo("IdentificationEntry")) != null)
          {
            // A table without the TimeStampServer column is dropped and recreated rather than
            // altered, so all stored identification entries are lost in that case.
            if (!tableInfoIdentificationEntry.Select(c => c.Name).Contains("TimeStampServer"))
            {
              Connection.DropTable<IdentificationEntry>();
              Connection.CreateTable<IdentificationEntry>();
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Errors are only logged, so the instance is still created and later calls may fail and
        // return null or false.
        LogUncategorized.Instance.Write(() => "Telephony: failed to init database", ex);
      }
    }


    public static ITelephony Instance
    {
      get { return instance; }
    }


    public IEnumerator<BlockingEntry> BlockingEntries
    {
      get
      {
        try
        {
          // Returns null when the query fails, so callers must check before enumerating.
          return Connection.Table<BlockingEntry>().GetEnumerator();
        }
        catch (Exception ex)
        {
          LogUncategorized.Instance.Write(() => "Telephony.BlockingEntries: failed to get blocking entries", ex);
        }

        return null;
      }
    }


    public IEnumerator<IdentificationEntry> IdentificationEntries
    {
      get
      {
        try
        {
          IdentificationEntry[] identificationEntries;

          // All rows are read into memory first; the filter below runs lazily, so DateTime.UtcNow
          // is taken when the caller enumerates.
          if ((identificationEntries = Connection.Table<IdentificationEntry>().ToArray()) != null)
          {
            // Entries without the CallTypeHasInterrupts flag are always kept; flagged entries are
            // kept only while their TimeStamp is at most ANYDEVICE_VALIDITYLIMIT_MAINNUMBERS
            // seconds old, the same rule GetIdentificationEntry applies.
            return identificationEntries.Where(i => !i.CallType.HasFlag(PNCallTypes.CallTypeHasInterrupts) ||
                                                    DateTime.UtcNow.Subtract(i.TimeStamp).TotalSeconds <= BaseTelephony.ANYDEVICE_VALIDITYLIMIT_MAINNUMBERS)
                                        .GetEnumerator();
          }
        }
        catch (Exception ex)
        {
          LogUncategorized.Instance.Write(() => "Telephony.IdentificationEntries: failed to get identification entries", ex);
        }
 
        return null;
      }
    }


    public IdentificationEntry GetIdentificationEntry(long phoneNumber)
    {
      try
      {
        IdentificationEntry identificationEntry;

        // Only the first row with this number is checked; if it fails the age rule, null is
        // returned without looking at further rows.
        if ((identificationEntry = Connection.Table<IdentificationEntry>().FirstOrDefault(i => i.PhoneNumber.Equals(phoneNumber))) != null)
        {
          // Ignore ghosted entries with an invalid time stamp
          if (!identificationEntry.CallType.HasFlag(PNCallTypes.CallTypeHasInterrupts) ||
               DateTime.UtcNow.Subtract(identificationEntry.TimeStamp).TotalSeconds <= BaseTelephony.ANYDEVICE_VALIDITYLIMIT_MAINNUMBERS)
          {
            return identificationEntry;
          }
        }
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => $"Telephony.GetIdentificationEntry: failed to get identification entry. phoneNumber = [{phoneNumber}]", ex);
      }

      return null;
    }


    public bool InsertOrUpdateIdentificationEntries(string callAnnouncement, long[] callAnnouncementPhoneNumbers, long callAnnouncementTimeStamp)
    {
      bool                phoneNumbersWithCallTypeMainExist = false;
      PNCallAnnouncement pnCallAnnouncement;

      // If the announcement string yields no PNCallAnnouncement, nothing is written and false is
      // returned.
      if ((pnCallAnnouncement = callAnnouncement.GetCallAnnouncement()) != null)
      {
        try
        {
          int  imax;
          long phoneNumberPartner;

          if (callAnnouncementPhoneNumbers != null)
          {
            // Duplicates are removed first so the last position, used for the partner and the
            // unflagged entry, is well defined; e.g. [111, 222, 111, 333] becomes [111, 222, 333]
            // with imax 2 and partner 333.
            callAnnouncementPhoneNumbers = callAnnouncementPhoneNumbers.Distinct().ToArray();

            if ((imax = callAnnouncementPhoneNumbers.Length - 1) > -1)
            {
              // Save time stamps from previous server entries and do not override them with older ones in case of a sync
              Dictionary<long, long> timeStampsServer;

              Connection.BeginTransaction();

              phoneNumberPartner = callAnnouncementPhoneNumbers.Last(); // Use the last list entry (the one with the least priority) as partner to ensure searchability for all alternate numbers

              // The numbers are longs and are inlined into the IN list as numeric literals; the
              // result maps each stored number to its saved server time stamp.
              timeStampsServer = Connection.Query<IdentificationEntry>($"SELECT * FROM \"{nameof(IdentificationEntry)}\" WHERE \"{nameof(IdentificationEntry.PhoneNumber)}\" IN ({String.Join(", ", callAnnouncementPhoneNumbers)})")
                                           .ToDictionary(i => i.PhoneNumber, i => i.TimeStampServer);

              // Zero numbers are dropped, and a number is written only when the incoming server
              // time stamp is zero, the number has no stored entry, or the incoming stamp is
              // strictly newer; e.g. stored 500 with incoming 400 leaves that entry untouched,
              // while 600 replaces it.
              foreach (IdentificationEntry identificationEntry in callAnnouncementPhoneNumbers.Select((p, i) =>
                                                                                                       {
                                                                                                         // Sets the return flag when any number before the
                                                                                                         // last one is non-zero; in the example above 111 and
                                                                                                         // 222 set it. Since this runs in the projection, the
                                                                                                         // flag reflects the input even for entries filtered
                                                                                                         // out or not written.
                                                                                                         if (i < imax && !p.Equals(0))
                                                                                                         {
                                                                                                           phoneNumbersWithCallTypeMainExist = true;
                                                                                                         }


                                                                                                         // Every number but the last gets
                                                                                                         // CallTypeHasInterrupts added to the announced call
                                                                                                         // type, which subjects it to the age rule on read;
                                                                                                         // the last keeps the announced call type unchanged,
                                                                                                         // and all entries share the same partner.
                                                                                                         return new IdentificationEntry
                                                                                                         {
                                                                                                           PhoneNumber        = p,
                                                                                                           PhoneNumberPartner = phoneNumberPartner,
                                                                                                           CallType           = pnCallAnnouncement.CallType | (i.Equals(imax) ? PNCallTypes.CallTypeNone : PNCallTypes.CallTypeHasInterrupts),
                                                                                                           Company            = pnCallAnnouncement.Company,
                                                                                                           Department         = pnCallAnnouncement.Department,
                                                                                                           FirstName          = pnCallAnnouncement.FirstName,
                                                                                                           Name               = pnCallAnnouncement.Name,
                                                                                                           TimeStamp          = DateTime.UtcNow,
                                                                                                           TimeStampServer    = callAnnouncementTimeStamp
                                                                                                         };
                                                                                                       }).Where(i => !i.PhoneNumber.Equals(0) && (callAnnouncementTimeStamp.Equals(0) || !timeStampsServer.ContainsKey(i.PhoneNumber) || callAnnouncementTimeStamp > timeStampsServer[i.PhoneNumber]))
                                                                           .ToList())
              {
                Connection.InsertOrReplace(identificationEntry);
              }

              Connection.Commit();
            }
          }
        }
        catch (Exception ex)
        {
          LogUncategorized.Instance.Write(() => $"Telephony.InsertOrUpdateIdentificationEntries: failed to insert or update identification entries. callAnnouncement = [{callAnnouncement}], callAnnouncementPhoneNumbers (long[]) = [{String.Join(", ", callAnnouncementPhoneNumbers)}]", ex);

          try
          {
            // Rollback is tried only inside an open transaction, and its own errors are swallowed
            // so the method still returns the flag.
            if (Connection.IsInTransaction)
            {
              Connection.Rollback();
            }
          }
          catch
          {
          }
        }
      }

      return phoneNumbersWithCallTypeMainExist;
    }


    public bool InsertOrUpdateIdentificationEntries(string callAnnouncement, string callAnnouncementPhoneNumbers, long callAnnouncementTimeStamp)
    {
      try
      {
        Tuple<long[], long> tupleCallAnnouncementPhoneNumbers;

        // When the parsed tuple's single number in Item2 is zero, nothing is written and false is
        // returned; otherwise Item2 is appended after the Item1 numbers, so it becomes the partner
        // of all entries and the one without the interrupts flag.
        if ((tupleCallAnnouncementPhoneNumbers = callAnnouncementPhoneNumbers.GetCallAnnouncementPhoneNumbers()).Item2.Equals(0) == false)
        {
          return InsertOrUpdateIdentificationEntries(callAnnouncement, tupleCallAnnouncementPhoneNumbers.Item1.Concat(new[] {tupleCallAnnouncementPhoneNumbers.Item2}).ToArray(), callAnnouncementTimeStamp);
        }
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => $"Telephony.InsertOrUpdateIdentificationEntries: failed to insert or update identification entries. callAnnouncement = [{callAnnouncement}], callAnnouncementPhoneNumbers (string) = [{callAnnouncementPhoneNumbers}]", ex);
      }

      return false;
    }


    public void TruncateIdentificationEntries()
    {
      try
      {
        // Deletes every row older than the oldest of the 100 most recent time stamps. Rows tied
        // with that boundary stamp survive, so more than 100 can remain; with 100 or fewer rows
        // nothing is deleted, and on an empty table MIN yields NULL, so the comparison deletes
        // nothing. Errors are ignored.
        Connection.Execute($"DELETE FROM \"{nameof(IdentificationEntry)}\" WHERE \"{nameof(IdentificationEntry.TimeStamp)}\" < (SELECT MIN(\"{nameof(IdentificationEntry.TimeStamp)}\") FROM (SELECT \"{nameof(IdentificationEntry.TimeStamp)}\" FROM \"{nameof(IdentificationEntry)}\" ORDER BY \"{nameof(IdentificationEntry.TimeStamp)}\" DESC LIMIT 100))");
      }
      catch
      {
      }
    }


    public void UpdateBlockingEntries(long[] phoneNumbers)
    {
      try
      {
        // Deleting and inserting run in one transaction, so the blocking list is replaced as a
        // whole; on failure the rollback leaves the previous list in place.
        Connection.BeginTransaction();
        Connection.DeleteAll<BlockingEntry>();

        // A null or empty array leaves the table empty after the commit; otherwise duplicates are
        // removed and every new row gets the current UTC time.
        if (phoneNumbers != null && phoneNumbers.Length > 0)
        {
          foreach (BlockingEntry blockingEntry in phoneNumbers.Distinct().Select(p => new BlockingEntry
                                                                                      {
                                                                                        PhoneNumber = p,
                                                                                        TimeStamp   = DateTime.UtcNow
                                                                                      }).ToList())
          {
            Connection.InsertOrReplace(blockingEntry);
          }
        }

        Connection.Commit();
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "Telephony.InsertOrUpdateBlockingEntry: failed to insert or update blocking entry. phoneNumbers = [" + (phoneNumbers == null ? "null" : String.Join(", ", phoneNumbers)) + "]", ex);

        try
        {
          if (Connection.IsInTransaction)
          {
            Connection.Rollback();
          }
        }
        catch
        {
        }
      }
    }
  }
}
