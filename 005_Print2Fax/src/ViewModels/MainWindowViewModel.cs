namespace Print2Fax.ViewModels
{
    using System.Collections.ObjectModel;
    using BiPrnDrvLib;
    using P2FDataAccess;
    using P2FModels;
    using Prism.Mvvm;
    using Print2Fax.Interface;

    /// <summary>
    /// The main window: the recipient being typed, the recipients and documents of the fax being
    /// prepared, and the login's busy state.
    /// </summary>
    public class MainWindowViewModel : BindableBase, ILoginViewModel
    {
        private bool enableBusyIndicator;
        private string busyContent;
        private Contact contactRecipient = new Contact();

        public bool EnableBusyIndicator
        {
            get { return enableBusyIndicator; }
            set { SetProperty(ref enableBusyIndicator, value); }
        }

        public string BusyContent
        {
            get { return busyContent; }
            set { SetProperty(ref busyContent, value); }
        }

        public Contact ContactRecipient
        {
            get { return contactRecipient; }
            set { SetProperty(ref contactRecipient, value); }
        }

        public ObservableCollection<Contact> Recipients { get; } = new ObservableCollection<Contact>();

        /// <summary>
        /// The printer capture, when it runs.
        /// </summary>
        public BiPrnDrv BiPrnDrv { get; set; }

        /// <summary>
        /// The main window binds nothing of the login, so there is nothing to refresh.
        /// </summary>
        public void NotifyLoginProperties()
        {
        }

        /// <summary>
        /// Empties the recipient fields and list, and with clearDocuments the captured documents too.
        /// </summary>
        public void ClearControls(bool clearDocuments)
        {
            ContactRecipient = new Contact();
            Recipients.Clear();
            if (clearDocuments)
            {
                DocumentService.DeleteOldTIF();
            }
        }

        /// <summary>
        /// Drops the fax that was being sent.
        /// </summary>
        public void Cancel()
        {
            GlobalData.SendingFaxRecipients.Clear();
        }
    }
}
