/*
 * Connects the import window to its ImportAddressBookViewModel, so the view model can drive
 * controls it never references directly. The constructor gives it callbacks for selecting all
 * rows, closing and opening the file dialog. It also routes browse-path changes, grid selection
 * changes and key presses back into the view model. Clicks on a row's checkbox reach
 * RowCheckCommand as a GridViewRow.
 */
using System.Windows;
using P2FChildWindow;
using Print2Fax.Helpers;
using Print2Fax.ViewModels;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Print2Fax.Views
{
    /// <summary>
    /// Interaction logic for ImportAddressBook.xaml
    /// </summary>
    public partial class ImportAddressBook 
    {
        private readonly ImportAddressBookViewModel viewModel = new ImportAddressBookViewModel(App.EventAggregator);

        /// <summary>
        /// Hands the view model what it calls on the window: the grid's selection, closing, the
        /// file dialog, the chosen file and the keys pressed.
        /// </summary>
        public ImportAddressBook()
        {
            InitializeComponent();
            this.DataContext = viewModel;
            // Selecting all rows checks every grid row through the helper and also sets the view
            // model's flag, so the header checkbox state follows.
            viewModel.SelectAllRows = () => { GridViewHelpers.ProcessSelectAllChecked(importGrid, true); viewModel.IsSelectAllChecked = true; };
            viewModel.CloseWindow = Close;
            viewModel.ShowFileDialog = () => browseControl.ShowFileDialog?.Invoke();
            browseControl.PathChanged += (s, e) => viewModel.SelectFileCommand.Execute(null);
            // SelectedContacts is cleared and refilled on every change to the grid's selection, so
            // removals are mirrored as well as additions.
            importGrid.SelectedItems.CollectionChanged += (s, e) =>
            {
                viewModel.SelectedContacts.Clear();
                foreach (object item in importGrid.SelectedItems)
                {
                    viewModel.SelectedContacts.Add(item);
                }
            };
            this.PreviewKeyDown += (s, e) => viewModel.OnKeyPressed(e);
        }

        private void RowCheck_Click(object sender, RoutedEventArgs e)
        {
            // A new GridViewRow is built around the clicked item and the grid, so the command gets
            // both the data item and the grid it belongs to.
            var row = new GridViewRow { Item = ((FrameworkElement)sender).DataContext, GridViewDataControl = importGrid };
            viewModel.RowCheckCommand.Execute(row);
        }
    }
}
