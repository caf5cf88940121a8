namespace Print2Fax.ViewModels
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Linq;
    using System.Windows;
    using BiPrnDrvLib;
    using P2FChildWindow;
    using P2FDataAccess;
    using P2FModels;
    using Prism.Commands;
    using Prism.Mvvm;
    using Print2Fax.Interface;
    using Print2Fax.Models;
    using Print2Fax.Service;
    using Print2Fax.Views;
    using Settings = Print2Fax.Properties.Settings;

    /// <summary>
    /// The main window: the recipient being typed, the recipients and documents of the fax being
    /// prepared and its sending, the address books to pick recipients from, and the login.
    /// </summary>
    public class MainWindowViewModel : BindableBase, ILoginViewModel
    {
        private bool enableBusyIndicator;
        private string busyContent;
        private Contact contactRecipient = new Contact();
        private AddressBook selectedAddressBook;
        private DataTable bookContacts;

        public MainWindowViewModel(LoginService loginService)
        {
            LoginService = loginService;
            LogOutCommand = new DelegateCommand(async () => await LoginService.ProcessLogOut(this));
            AddRecipientCommand = new DelegateCommand(AddRecipient);
            EditRecipientCommand = new DelegateCommand<Contact>(EditRecipient);
            DeleteRecipientCommand = new DelegateCommand<Contact>(recipient => Recipients.Remove(recipient));
            OptionsCommand = new DelegateCommand(() => new Options { Owner = Application.Current.MainWindow }.ShowDialogWindow());
            ManageDocumentsCommand = new DelegateCommand(ManageDocuments);
            SendCommand = new DelegateCommand(Send);
            AddBookContactCommand = new DelegateCommand(AddBookContact);
            NewAddressBookCommand = new DelegateCommand(() => OpenAddressBook(null));
            EditAddressBookCommand = new DelegateCommand(() => OpenAddressBook(SelectedAddressBook));
        }

        public DelegateCommand AddBookContactCommand { get; }

        public DelegateCommand NewAddressBookCommand { get; }

        public DelegateCommand EditAddressBookCommand { get; }

        public List<AddressBook> AddressBooks
        {
            get { return GlobalData.AddressBooks; }
        }

        /// <summary>
        /// The address book whose contacts are offered as recipients.
        /// </summary>
        public AddressBook SelectedAddressBook
        {
            get { return selectedAddressBook; }
            set
            {
                SetProperty(ref selectedAddressBook, value);
                BookContacts = value == null ? null : P2FDataAccessService.PopulateAddressBookContacts(AddAddressBookViewModel.StoredName(value));
            }
        }

        public DataTable BookContacts
        {
            get { return bookContacts; }
            set { SetProperty(ref bookContacts, value); }
        }

        public DataRowView SelectedBookContact { get; set; }

        public DelegateCommand AddRecipientCommand { get; }

        public DelegateCommand<Contact> EditRecipientCommand { get; }

        public DelegateCommand<Contact> DeleteRecipientCommand { get; }

        public DelegateCommand OptionsCommand { get; }

        public DelegateCommand ManageDocumentsCommand { get; }

        public DelegateCommand SendCommand { get; }

        /// <summary>
        /// The page shown in the main window: the first captured one.
        /// </summary>
        public TIFModel CurrentDocument
        {
            get { return GlobalData.Documents.FirstOrDefault(); }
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
            ReloadAddressBooks();
        }

        /// <summary>
        /// Reads the address books again and chooses the default one.
        /// </summary>
        public void ReloadAddressBooks()
        {
            GlobalData.ReloadAddressBookLists();
            ShowAddressBooks();
        }

        /// <summary>
        /// Shows the address books GlobalData holds and chooses the default one.
        /// </summary>
        private void ShowAddressBooks()
        {
            OnPropertyChanged(nameof(AddressBooks));
            SelectedAddressBook = AddressBooks.FirstOrDefault(b => b.IsDefault) ?? AddressBooks.FirstOrDefault();
        }

        /// <summary>
        /// Opens the address-book window; its Save reloads the lists itself.
        /// </summary>
        private void OpenAddressBook(AddressBook book)
        {
            new AddAddressBook(book) { Owner = Application.Current.MainWindow }.ShowDialogWindow();
            ShowAddressBooks();
        }

        /// <summary>
        /// Adds the chosen contact of the address book to the recipients.
        /// </summary>
        public void AddBookContact()
        {
            if (SelectedBookContact != null)
            {
                Recipients.Add(new Contact
                {
                    Name = SelectedBookContact["Name"].ToString(),
                    Company = SelectedBookContact["Company"].ToString(),
                    Faxnumber = SelectedBookContact["Fax Number"].ToString()
                });
            }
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
                OnPropertyChanged(nameof(CurrentDocument));
            }
        }

        /// <summary>
        /// Starts the printer capture on the spool folder; each job is read into the fax being prepared.
        /// </summary>
        public void StartCapture(string spoolFolder)
        {
            BiPrnDrv = new BiPrnDrv(spoolFolder);
            BiPrnDrv.JobCaptured += (pages, grpFile) => Application.Current.Dispatcher.Invoke(() => ReadPrintJob(pages, grpFile));
        }

        private void ReadPrintJob(string[] pages, string grpFile)
        {
            var processing = new ProcessingDocuments();
            processing.Show();
            AddPrintJob(pages, grpFile);
            processing.Close();
            ((MainWindow)Application.Current.MainWindow).OpenPrint2Fax();
        }

        /// <summary>
        /// Adds a print job's pages to the documents and the recipients its .grp file names.
        /// </summary>
        public void AddPrintJob(IEnumerable<string> pages, string grpFile)
        {
            foreach (string page in pages)
            {
                GlobalData.Documents.Add(new TIFModel { TIFPath = page });
            }

            var recipient = new ParseRecipient();
            for (int i = 1; grpFile != null && recipient.ParseRecipientFile(grpFile, i); i++)
            {
                Recipients.Add(new Contact { Name = recipient.RecipientName, Company = recipient.Company, Faxnumber = recipient.FaxNumber });
            }

            OnPropertyChanged(nameof(CurrentDocument));
        }

        private void AddRecipient()
        {
            Recipients.Add(ContactRecipient);
            ContactRecipient = new Contact();
        }

        /// <summary>
        /// Puts the row back in the recipient fields to be changed and added again.
        /// </summary>
        private void EditRecipient(Contact recipient)
        {
            Recipients.Remove(recipient);
            ContactRecipient = recipient;
        }

        private void ManageDocuments()
        {
            new ManageDocument { Owner = Application.Current.MainWindow }.ShowDialogWindow();
            OnPropertyChanged(nameof(CurrentDocument));
        }

        /// <summary>
        /// What keeps the fax from being sent, or null.
        /// </summary>
        public string CheckRecipients()
        {
            if (Recipients.Count == 0)
            {
                return "Please add a recipient";
            }

            Contact missing = Recipients.FirstOrDefault(r => string.IsNullOrWhiteSpace(r.Faxnumber));
            return missing == null ? null : "Please enter the fax number of " + missing.Name;
        }

        /// <summary>
        /// Ten digits not starting with 1: the number lacks the country code.
        /// </summary>
        public static bool LacksCountryCode(string faxNumber)
        {
            return faxNumber.Length == 10 && !faxNumber.StartsWith("1");
        }

        private async void Send()
        {
            string problem = CheckRecipients();
            if (problem != null)
            {
                Messages.ShowWarningMessage(problem, false);
                return;
            }

            if (!GlobalData.HasLogin && !await LoginService.InitiateLogin(this, ConfigSettings.RememberCredentialsOnApplicationExit))
            {
                return;
            }

            foreach (Contact recipient in Recipients.Where(r => LacksCountryCode(r.Faxnumber)))
            {
                var model = new ValidateFaxNumberModel { FaxNumber = recipient.Faxnumber };
                var validate = new ValidateFaxNumber { Owner = Application.Current.MainWindow };
                App.EventAggregator.GetEvent<FaxValidationEvent>().Publish(model);
                validate.ShowDialogWindow();
                if (model.AddOneToNumber)
                {
                    recipient.Faxnumber = "1" + recipient.Faxnumber;
                }
            }

            string ask = Settings.Default.AskForNotificationEmailAddress;
            if (ask == EmailNotification.Ask.ToString() || ask == EmailNotification.Required.ToString())
            {
                new EmailNotifications { Owner = Application.Current.MainWindow }.ShowDialogWindow();
            }
            else
            {
                GlobalData.EmailNotifications = ask == EmailNotification.Yes.ToString() ? Settings.Default.WebServiceNotifiationEmailAddress : string.Empty;
            }

            List<IMessage> messages = BuildMessages();
            var sending = new SendingFax();
            App.EventAggregator.GetEvent<SendingFaxEvent>().Publish(messages);
            if (ConfigSettings.DisplaySendDialog)
            {
                sending.Show();
            }
            else
            {
                ((SendingFaxViewModel)sending.DataContext).OnLoadWindowCommand.Execute(sending);
            }

            // The sending window deletes the pages once they are sent.
            ClearControls(false);
            GlobalData.Documents.Clear();
            OnPropertyChanged(nameof(CurrentDocument));
        }

        /// <summary>
        /// One message a recipient, with the captured pages, the sender, cover page, options and
        /// notification address; the recipients' sending status starts in SendingFaxRecipients.
        /// </summary>
        public List<IMessage> BuildMessages()
        {
            string coverName = GlobalData.ListCoverPages.Any(c => c.CoverPageName == ConfigSettings.ServerSideCoverPageName)
                ? ConfigSettings.ServerSideCoverPageName
                : GlobalData.DefaultUserCoverPage?.CoverPageName;
            OptionsModel options = GlobalData.OptionsModel;
            var messages = new List<IMessage>();
            GlobalData.SendingFaxRecipients.Clear();
            foreach (Contact recipient in Recipients)
            {
                var message = new WebServiceMessage
                {
                    ServiceLocation = ConfigSettings.FaxWebServiceUrl,
                    AccessToken = GlobalData.AccessToken,
                    Header = GlobalData.CustomerID.ToString(),
                    ServiceUserName = GlobalData.UserName,
                    ServicePassword = GlobalData.Password,
                    SenderName = GlobalData.UserAccountDefault.SenderName,
                    SenderCompany = GlobalData.UserAccountDefault.SenderCompany,
                    SenderFax = GlobalData.UserAccountDefault.SenderFax,
                    SenderPhone = GlobalData.UserAccountDefault.SenderPhone,
                    RecipientName = recipient.Name,
                    RecipientCompany = recipient.Company,
                    FaxNumber = recipient.Faxnumber,
                    CoverName = coverName,
                    ReferenceId = options.ReferenceId,
                    EmailNotificationAddress = GlobalData.EmailNotifications,
                    IncludeDeliveredImage = Settings.Default.IncludeDeliveredImageWithNotificationEmail
                };
                if (options.DelaySendEnabled)
                {
                    message.JobScheduleStartType = JobScheduleStartType.Scheduled;
                    message.JobScheduleStartDate = options.ScheduledDateTime.ToString("o");
                }

                foreach (TIFModel document in GlobalData.Documents)
                {
                    message.FileList.Add(document.TIFPath);
                }

                messages.Add(message);
                GlobalData.SendingFaxRecipients.Add(new Contact
                {
                    Name = recipient.Name,
                    Faxnumber = recipient.Faxnumber,
                    Status = ContactStatus.InProgress.ToString(),
                    Scheduledon = options.DelaySendEnabled ? options.ScheduledDateTime : System.DateTime.Now
                });
            }

            return messages;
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
