using System.Diagnostics;
using System.Net.Mail;
using System.Windows;
using System.Windows.Interop;
using P2FChildWindow;
using P2FDataAccess;
using Print2Fax.ViewModels;

namespace Print2Fax.Views
{
    /// <summary>
    /// Interaction logic for AddAddressBook.xaml
    /// </summary>
    public partial class AddAddressBook
    {
        /// <summary>
        /// A new address book, or the given one to edit.
        /// </summary>
        public AddAddressBook(P2FModels.AddressBook book = null)
        {
            InitializeComponent();
            var viewModel = new AddAddressBookViewModel(App.EventAggregator, book) { CloseWindow = Close };
            this.DataContext = GlobalData.AddAddressBookViewModel = viewModel;
        }
        private void AddAddressbookWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The closing handler reads the shared view model from GlobalData, so it must be an
            // AddAddressBookViewModel by then; otherwise the cast yields null and the next line
            // throws.
            AddAddressBookViewModel AddressBookViewModel = GlobalData.AddAddressBookViewModel as AddAddressBookViewModel;

            //If there is any Outlook instance existed then release it.
            if(AddressBookViewModel.app != null)
            {
                // The Outlook profile chosen in this window is handed back to the shared profile
                // list before the COM object is released.
                if(GlobalData.OutLookProfiles != null)
                    GlobalData.OutLookProfiles.Data = AddressBookViewModel.OutlookProfile;
                System.Runtime.InteropServices.Marshal.ReleaseComObject(AddressBookViewModel.app);

                //Kill outlookProcess if some outlook umnormal end 
                if (AddressBookViewModel.outlookProcesses.Length == 0)
                {
                    foreach (var outlook in Process.GetProcessesByName("Outlook"))
                        outlook.Kill();
                }
                // Clearing the reference makes a second close skip the release, since a released
                // COM object must not be released again.
                AddressBookViewModel.app = null;
            }
        }
    }
}
