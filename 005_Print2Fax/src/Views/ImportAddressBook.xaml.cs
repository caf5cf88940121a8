using System.Windows;
using P2FChildWindow;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Print2Fax.Views
{
    /// <summary>
    /// Interaction logic for ImportAddressBook.xaml
    /// </summary>
    public partial class ImportAddressBook 
    {
        /// <summary>
        /// Only builds the XAML-defined window; import logic lives outside this code-behind.
        /// </summary>
        public ImportAddressBook()
        {
            InitializeComponent();
            this.DataContext = new ViewModels.ImportAddressBookViewModel(App.EventAggregator);
        }
    }
}
