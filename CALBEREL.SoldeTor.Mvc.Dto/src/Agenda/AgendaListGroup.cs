/*
 * Groups agenda list items under a title with an expanded flag and an index. Items is not
 * initialized here, so it starts null until a caller assigns a list.
 */
using System.Collections.Generic;

namespace CALBEREL.SoldeTor.Mvc.Dto.Agenda
{
    public class AgendaListGroup
    {
        #region Properties

        public string Title { get; set; }

        public bool IsExpanded { get; set; }

        public List<AgendaListItem> Items { get; set; }

        public int GroupIndex { get; set; }

        #endregion
    }
}
