using System.ComponentModel;
using System.Windows.Input;

namespace CALBEREL.SoldeTor.UI.ViewItems
{
    /// <summary>
    /// Base of the list items: a title and the command run when the item is tapped.
    /// </summary>
    public class ViewItemBase : INotifyPropertyChanged
    {
        private string _title;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the title shown for the item.
        /// </summary>
        public string Title { get { return _title; } set { _title = value; OnPropertyChanged(nameof(Title)); } }

        /// <summary>
        /// Gets or sets the command run when the item is tapped; its parameter is the page.
        /// </summary>
        public ICommand PrimaryCommand { get; set; }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
