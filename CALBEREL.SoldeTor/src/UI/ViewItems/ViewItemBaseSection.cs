using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CALBEREL.SoldeTor.UI.ViewItems
{
    public class ViewItemBaseSection<H, T> : ObservableCollection<T>
    {
        /// <summary>
        /// Gets or sets the section header.
        /// </summary>
        public H SectionHeader { get; set; }
        /// <summary>
        /// Gets or sets the header offset to display header not directly under navigation bar
        /// </summary>
        public string HeaderHeightOffset { get; set; }

        /// <summary>
        /// Items go into the inner Items list directly, so no change event is raised per item
        /// during construction; a null items argument throws.
        /// </summary>
        public ViewItemBaseSection(H key, IEnumerable<T> items, string headerHeightOffset = "0")
        {
            this.SectionHeader = key;
            this.HeaderHeightOffset = headerHeightOffset;
            foreach (var item in items)
                this.Items.Add(item);
        }
    }
}
