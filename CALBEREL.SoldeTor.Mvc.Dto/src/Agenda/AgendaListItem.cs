/*
 * Describes one agenda entry for a list view, with an optional start time and a linked Contact.
 * Its GroupIndex is stored separately from AgendaListGroup.GroupIndex, and nothing here keeps the
 * two in step.
 */
using System;
using CALBEREL.SoldeTor.Mvc.Dto.Contacts;

namespace CALBEREL.SoldeTor.Mvc.Dto.Agenda
{
    public class AgendaListItem
    {
        #region Properties

        public string Subject { get; set; }

        public string Type { get; set; }

        public bool IsActive { get; set; }

        public bool IsAllDayEvent { get; set; }

        public int GroupIndex { get; set; }

        public string Location { get; set; }

        public string Organizer { get; set; }

        public DateTime? StartTime { get; set; }

        public Contact Contact { get; set; }

        public string ItemId { get; set; }

        public bool CanAccessDetails { get; set; }

        #endregion
    }
}
