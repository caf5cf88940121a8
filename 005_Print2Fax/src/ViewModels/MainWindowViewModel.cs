namespace Print2Fax.ViewModels
{
    using System.Collections.ObjectModel;
    using BiPrnDrvLib;
    using P2FDataAccess;
    using P2FModels;
    using Prism.Commands;
    using Prism.Mvvm;
    using Print2Fax.Interface;
    using Print2Fax.Service;

    /// <summary>
    /// The main window: the recipient being typed, the recipients and documents of the fax being
    /// prepared, and the login's busy state.
    /// </summary>
    public class MainWindowViewModel : BindableBase, ILoginViewModel
    {
        private bool enableBusyIndicator;
        private string busyContent;
        private Contact contactRecipient = new Contact();

        public MainWindowViewModel(LoginService loginService)
        {
            LoginService = loginService;
            LogOutCommand = new DelegateCommand(async () => await LoginService.ProcessLogOut(this));
        }

        /// <summary>
        /// The login the program started with; sign-out and later sign-ins go through it.
        /// </summary>
        public LoginService LoginService { get; }

        public DelegateCommand LogOutCommand { get; }

        /// <summary>
        /// The signed-in user, or empty when nobody is signed in.
        /// </summary>
        public string UserName
        {
            get { return GlobalData.HasLogin ? GlobalData.UserName : string.Empty; }
        }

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
        /// Shows the user who is signed in now.
        /// </summary>
        public void NotifyLoginProperties()
        {
            OnPropertyChanged(nameof(UserName));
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
