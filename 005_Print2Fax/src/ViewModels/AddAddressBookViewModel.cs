/*
 * Backs the window that creates a new address book or edits a stored one. The constructor wires
 * the commands and fills Contacts, either from the stored book or as an empty table. Choosing the
 * Outlook contacts type starts Outlook and lists its mailboxes, and choosing a mailbox loads its
 * folders; for Exchange or Office 365, Connect loads the folders instead. LoadContacts then
 * replaces the table with the chosen folder's contacts. Rows are then added, edited, imported or
 * deleted in that DataTable, and Save creates a new book, writes the table under StoredName and
 * reloads the global lists. Problems travel as strings, with null meaning success, and ShowProblem
 * turns them into warnings.
 */
namespace Print2Fax.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Linq;
    using Microsoft.Office.Interop.Outlook;
    using P2FDataAccess;
    using P2FModels;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Mvvm;
    using Print2Fax.Views;
    using AddressBookFolder = P2FModels.AddressBookFolder;
    using Mailbox = DorroVo.Mailbox;

    /// <summary>
    /// The add-address-book window: a new book of one of the types, or an existing one to edit,
    /// with its contacts; Outlook, Exchange and Office 365 books are linked to a folder there.
    /// </summary>
    public class AddAddressBookViewModel : BindableBase
    {
        /// <summary>
        /// The Outlook application started for this window, released when it closes.
        /// </summary>
        public Application app;

        /// <summary>
        /// The Outlook processes that ran before this window started Outlook.
        /// </summary>
        public Process[] outlookProcesses = new Process[0];

        /// <summary>
        /// Null for a new book. IsNewBook and Save decide between creating and updating on this
        /// alone.
        /// </summary>
        private readonly AddressBook editedBook;
        private AddressBookDisplayType selectedBookType;
        private List<Mailbox> mailboxes;
        private Mailbox selectedMailbox;
        private List<AddressBookFolder> folders;
        private DataTable contacts;
        /// <summary>
        /// Set by EditContact and consumed by AddContact. While it is set, AddContact writes into
        /// this row instead of adding a new one.
        /// </summary>
        private DataRow editedRow;
        private string contactName;
        private string contactCompany;
        private string contactFaxNumber;

        /// <summary>
        /// A new book, or with editedBook that book and its contacts.
        /// </summary>
        public AddAddressBookViewModel(IEventAggregator eventAggregator, AddressBook editedBook = null)
        {
            this.editedBook = editedBook;
            // Every instance subscribes to the same event, so AddImportedContacts has to filter
            // out imports meant for another window.
            eventAggregator.GetEvent<ImportContactsEvent>().Subscribe(AddImportedContacts);
            // Connect and LoadContacts report a problem string. ShowProblem shows it, and the
            // command discards the bool it returns.
            ConnectCommand = new DelegateCommand(() => ShowProblem(Connect()));
            LoadContactsCommand = new DelegateCommand(() => ShowProblem(LoadContacts()));
            AddContactCommand = new DelegateCommand(AddContact);
            EditContactCommand = new DelegateCommand<DataRowView>(row => EditContact(row.Row));
            // DataRow.Delete removes a row that was added since the table was last accepted, and
            // only marks an older row as Deleted.
            DeleteContactCommand = new DelegateCommand<DataRowView>(row => row.Row.Delete());
            ImportCommand = new DelegateCommand(() => new ImportAddressBook().ShowDialogWindow());
            // The window closes only when Save returns null. On a problem it stays open with the
            // user's input intact.
            SaveCommand = new DelegateCommand(() => { if (ShowProblem(Save())) CloseWindow?.Invoke(); });
            if (editedBook != null)
            {
                BookName = editedBook.Name;
                // The lookup uses StoredName, so an Outlook, Exchange or Office 365 book is read
                // under its prefixed name, the same name Save writes it back under.
                Contacts = P2FDataAccessService.PopulateAddressBookContacts(StoredName(editedBook));
                IsDefault = editedBook.IsDefault;
            }
            else
            {
                // The table name given here is temporary, because Save sets TableName to the
                // book's stored name before writing.
                Contacts = P2FDataAccessService.GenerateNewAddressBookContacts("AddressBook");
            }
        }

        /// <summary>
        /// Set to the chosen mailbox's name by SelectedMailbox. It becomes null when the mailbox is
        /// cleared.
        /// </summary>
        public object OutlookProfile { get; set; }

        /// <summary>
        /// The kinds of book that can be made; the window's fields show for the chosen kind.
        /// </summary>
        public List<AddressBookDisplayType> BookTypes { get; } = new List<AddressBookDisplayType>
        {
            new AddressBookDisplayType { Name = "Local address book", AddressBookType = AddressBookType.PublicFax },
            new AddressBookDisplayType { Name = "Address book in a shared folder", AddressBookType = AddressBookType.PublicTop },
            new AddressBookDisplayType { Name = "Link a shared address book", AddressBookType = AddressBookType.PublicEmail },
            new AddressBookDisplayType { Name = "Outlook contacts", AddressBookType = AddressBookType.Contacts },
            new AddressBookDisplayType { Name = "Exchange contacts", AddressBookType = AddressBookType.ExchangeContacts },
            new AddressBookDisplayType { Name = "Office 365 contacts", AddressBookType = AddressBookType.Office365Contacts }
        };

        public bool IsNewBook => editedBook == null;

        public AddressBookDisplayType SelectedBookType
        {
            get { return selectedBookType; }
            set
            {
                SetProperty(ref selectedBookType, value);
                // Only Outlook contacts need a local Outlook, and the app check keeps a second
                // Outlook from being started when the user switches back to this type. Exchange
                // and Office 365 wait for Connect instead.
                if (value?.AddressBookType == AddressBookType.Contacts && app == null)
                {
                    ShowProblem(StartOutlook());
                }
            }
        }

        public string BookName { get; set; }

        public string BookLocation { get; set; }

        public string EmailID { get; set; }

        public string Password { get; set; }

        public bool IsDefault { get; set; }

        public List<Mailbox> Mailboxes
        {
            get { return mailboxes; }
            set { SetProperty(ref mailboxes, value); }
        }

        public Mailbox SelectedMailbox
        {
            get { return selectedMailbox; }
            set
            {
                SetProperty(ref selectedMailbox, value);
                OutlookProfile = value?.MailboxName;
                if (value != null)
                {
                    // Picking a mailbox loads its folders at once. Clearing the selection to null
                    // leaves the previous folder list in place.
                    ShowProblem(LoadFolders(P2FDataAccessService.LoadOutlookAddressBookFolders(value.MailboxName, app, value.IsDefaultMailbox)));
                }
            }
        }

        /// <summary>
        /// The Outlook, Exchange or Office 365 folders to link.
        /// </summary>
        public List<AddressBookFolder> Folders
        {
            get { return folders; }
            set { SetProperty(ref folders, value); }
        }

        public AddressBookFolder SelectedFolder { get; set; }

        /// <summary>
        /// The book's contacts: ID, Name, Company, Fax Number.
        /// </summary>
        public DataTable Contacts
        {
            get { return contacts; }
            set { SetProperty(ref contacts, value); }
        }

        public string ContactName
        {
            get { return contactName; }
            set { SetProperty(ref contactName, value); }
        }

        public string ContactCompany
        {
            get { return contactCompany; }
            set { SetProperty(ref contactCompany, value); }
        }

        public string ContactFaxNumber
        {
            get { return contactFaxNumber; }
            set { SetProperty(ref contactFaxNumber, value); }
        }

        public Action CloseWindow { get; set; }

        public DelegateCommand ConnectCommand { get; }

        public DelegateCommand LoadContactsCommand { get; }

        public DelegateCommand AddContactCommand { get; }

        public DelegateCommand<DataRowView> EditContactCommand { get; }

        public DelegateCommand<DataRowView> DeleteContactCommand { get; }

        public DelegateCommand ImportCommand { get; }

        public DelegateCommand SaveCommand { get; }

        /// <summary>
        /// The name a book is stored under: linked books carry their kind as a prefix.
        /// </summary>
        public static string StoredName(AddressBook book)
        {
            // For example, an Outlook book named Clients is stored as OutlookAddressBookNamePrefix
            // followed by Clients, while local and imported books keep their bare name. Reading
            // contacts, naming the saved table and finding a credential all go through this
            // method, so the three stay in step.
            switch (book.AddressBookType)
            {
                case AddressBookType.Outlook: return AddressBookConfig.OutlookAddressBookNamePrefix + book.Name;
                case AddressBookType.Exchange: return AddressBookConfig.ExchangeAddressBookNamePrefix + book.Name;
                case AddressBookType.Office365: return AddressBookConfig.Office365AddressBookNamePrefix + book.Name;
                default: return book.Name;
            }
        }

        /// <summary>
        /// Returns true when there is no problem, so callers can use it directly as a success test.
        /// </summary>
        private static bool ShowProblem(string problem)
        {
            if (problem != null)
            {
                Messages.ShowWarningMessage(problem, false);
            }

            return problem == null;
        }

        private string StartOutlook()
        {
            // The running Outlook processes are taken before new Application() is called. Its
            // count therefore tells LoadContacts whether Outlook was open before this window
            // started it.
            outlookProcesses = Process.GetProcessesByName("Outlook");
            app = new Application();
            Response response = P2FDataAccessService.LoadOutlookMailboxList(app);
            // If the response carries no mailbox list, Mailboxes becomes null and so does the
            // selection below. Mailboxes are set even when the call failed.
            Mailboxes = response.Data as List<Mailbox>;
            // Choosing the default mailbox goes through the SelectedMailbox setter, which loads
            // that mailbox's folders straight away.
            SelectedMailbox = Mailboxes?.FirstOrDefault(m => m.IsDefaultMailbox);
            return response.Success ? null : response.Message;
        }

        private string LoadFolders(Response response)
        {
            Folders = response?.Data as List<AddressBookFolder>;
            // A null response, or a failed one with no message, gives "Unable to connect with
            // server". A failed response with message "x" gives "x". Either way Folders is set
            // from Data, which is null unless Data is a folder list.
            return response == null || !response.Success ? response?.Message ?? "Unable to connect with server" : null;
        }

        /// <summary>
        /// Signs in to Exchange with the e-mail and password, or to Office 365, and lists the folders.
        /// </summary>
        public string Connect()
        {
            // Office 365 signs in with the application's client id alone. Every other case,
            // including no type chosen, uses the typed e-mail and password for Exchange.
            return SelectedBookType?.AddressBookType == AddressBookType.Office365Contacts
                ? LoadFolders(P2FDataAccessService.LoadOffice365Folders(ConfigSettings.Office365ClientId))
                : LoadFolders(P2FDataAccessService.LoadExchangeFolders(EmailID, Password));
        }

        /// <summary>
        /// Fills the book with the contacts of the chosen folder.
        /// </summary>
        public string LoadContacts()
        {
            if (SelectedFolder == null)
            {
                return "Please select a folder";
            }

            Response response;
            // A type, and for Outlook contacts a mailbox, must already be chosen, or this throws
            // NullReferenceException. The default branch covers Exchange contacts and any other
            // type.
            switch (SelectedBookType.AddressBookType)
            {
                case AddressBookType.Contacts:
                    response = SelectedMailbox.IsDefaultMailbox
                        ? P2FDataAccessService.LoadOutlookAddressBook(SelectedFolder.DisplayItem, SelectedFolder.FolderCategories, outlookProcesses.Length > 0, app, false)
                        : P2FDataAccessService.LoadOutlookMailboxAddressBook(SelectedFolder.DisplayItem, SelectedMailbox.MailboxName, app, false);
                    break;
                case AddressBookType.Office365Contacts:
                    response = P2FDataAccessService.LoadOffice365AddressBook(SelectedFolder.DisplayItem, SelectedFolder.FolderCategories);
                    break;
                default:
                    response = P2FDataAccessService.LoadExchangeAddressBook(EmailID, Password, SelectedFolder.DisplayItem, SelectedFolder.FolderCategories);
                    break;
            }

            // On failure the rows already in the table are left as they were.
            if (!response.Success)
            {
                return response.Message;
            }

            // The table is replaced rather than appended to, so rows typed or imported before
            // loading are dropped. Data must be a List<Contact>, or the cast throws.
            Contacts = P2FDataAccessService.GenerateNewAddressBookContacts("AddressBook");
            foreach (Contact contact in (List<Contact>)response.Data)
            {
                // Values are added by position, in the table's column order: ID, Name, Company,
                // Fax Number.
                Contacts.Rows.Add(contact.ID, contact.Name, contact.Company, contact.Faxnumber);
            }

            return null;
        }

        /// <summary>
        /// Adds the contact in the fields, or puts back the row being edited with their values.
        /// </summary>
        public void AddContact()
        {
            DataRow row = editedRow ?? Contacts.NewRow();
            row["Name"] = ContactName;
            row["Company"] = ContactCompany;
            row["Fax Number"] = ContactFaxNumber;
            // An edited row already belongs to Contacts, and adding it again would throw. Only a
            // new row is added.
            if (editedRow == null)
            {
                Contacts.Rows.Add(row);
            }

            editedRow = null;
            // Both the edit marker and the fields are cleared, so the next Add makes a fresh row.
            ContactName = ContactCompany = ContactFaxNumber = string.Empty;
        }

        /// <summary>
        /// Puts the row's values in the fields, to be changed and added back.
        /// </summary>
        public void EditContact(DataRow row)
        {
            // The row is only changed when AddContact runs. Editing another row first drops the
            // pending field values.
            editedRow = row;
            ContactName = row["Name"].ToString();
            ContactCompany = row["Company"].ToString();
            ContactFaxNumber = row["Fax Number"].ToString();
        }

        /// <summary>
        /// The imported rows join the book being edited, the one the open window shows.
        /// </summary>
        private void AddImportedContacts(DataTable imported)
        {
            // Only the instance registered in GlobalData as the open window takes the rows.
            // Nothing in this class sets that reference.
            if (GlobalData.AddAddressBookViewModel != this)
            {
                return;
            }

            foreach (DataRow row in imported.Rows)
            {
                // ItemArray copies the values by position, so the imported table must have the
                // same columns in the same order. A row cannot be added directly to a second
                // table.
                Contacts.Rows.Add(row.ItemArray);
            }
        }

        /// <summary>
        /// Creates the book (a new one), saves its contacts and reloads the lists; the problem, or null.
        /// </summary>
        public string Save()
        {
            AddressBook book = editedBook;
            OutlookExchangeCredential credential = null;
            if (book == null)
            {
                if (SelectedBookType == null)
                {
                    return "Please select the type of address book";
                }

                // Create sets book before any failure return. Credential stays null for books that
                // are not linked.
                Response created = Create(out book, out credential);
                if (!created.Success)
                {
                    return created.Message;
                }
            }
            else
            {
                // Only linked books have a credential, matched by stored name. Local and imported
                // books find none here.
                credential = GlobalData.OutlookExchangeAddressBookCredentailsInfo.FirstOrDefault(c => c.AddressBookName == StoredName(book));
                // For an Exchange book whose saved e-mail no longer has a provider, the user is
                // asked to sign in again. If that dialog does not connect, nothing is written.
                if (credential != null && credential.Type == OutlookExchangeType.EXCHANGE &&
                    !P2FDataAccessService.HasExchangeProvider(Cryptography.Decrypt(credential.Email, "cpf")) && !AskExchangeCredential(credential))
                {
                    return "Could not connect to exchange";
                }
            }

            // The table name decides which book the contacts are stored under.
            Contacts.TableName = StoredName(book);
            // The second argument tells the store whether the book is linked, and so whether to
            // use the credential.
            Response saved = AddressBookConfig.SaveContactStoreDataTable(Contacts, credential != null, credential);
            if (credential != null)
            {
                // The credential is marked editable whether or not the save succeeded.
                credential.IsEditable = true;
            }

            if (IsDefault)
            {
                // The default book is recorded by its bare Name, without the stored-name prefix.
                // This runs even when the save failed.
                P2FDataAccessService.SaveDefaultAddressBook(book.Name);
            }

            // The lists are reloaded before the save's result is checked, so the rest of the
            // program sees the new state on failure too.
            GlobalData.ReloadAddressBookLists();
            return saved.Success ? null : saved.Message;
        }

        private Response Create(out AddressBook book, out OutlookExchangeCredential credential)
        {
            credential = null;
            // A book starts as Local, so PublicFax and any type not listed below take the default
            // branch.
            book = new AddressBook { Name = BookName, AddressBookType = AddressBookType.Local };
            switch (SelectedBookType.AddressBookType)
            {
                case AddressBookType.PublicTop:
                    book.AddressBookType = AddressBookType.Imported;
                    return P2FDataAccessService.CreateAddressBook(BookName, AddressBookType.Imported, BookLocation);
                case AddressBookType.PublicEmail:
                    // A linked shared book is named after the last segment of BookLocation. It is
                    // created with an empty name as Shared, while the in-memory book becomes
                    // Imported.
                    book.Name = System.IO.Path.GetFileName(BookLocation);
                    book.AddressBookType = AddressBookType.Imported;
                    return P2FDataAccessService.CreateAddressBook("", AddressBookType.Shared, BookLocation);
                case AddressBookType.Contacts:
                case AddressBookType.ExchangeContacts:
                case AddressBookType.Office365Contacts:
                    if (SelectedFolder == null)
                    {
                        return new Response { Message = "Please select a folder" };
                    }

                    book.AddressBookType = SelectedBookType.AddressBookType == AddressBookType.Contacts ? AddressBookType.Outlook
                        : SelectedBookType.AddressBookType == AddressBookType.ExchangeContacts ? AddressBookType.Exchange : AddressBookType.Office365;
                    // Outlook books take the folder's name, while Exchange and Office 365 books
                    // take the typed BookName.
                    book.Name = book.AddressBookType == AddressBookType.Outlook ? SelectedFolder.DisplayItem : BookName;
                    credential = new OutlookExchangeCredential
                    {
                        Type = book.AddressBookType == AddressBookType.Outlook ? OutlookExchangeType.OUTLOOK
                            : book.AddressBookType == AddressBookType.Exchange ? OutlookExchangeType.EXCHANGE : OutlookExchangeType.OFFICE365,
                        AddressBookName = StoredName(book),
                        Email = Cryptography.Encrypt(EmailID ?? string.Empty, "cpf"),
                        Password = Cryptography.Encrypt(Password ?? string.Empty, "cpf"),
                        FolderName = SelectedFolder.DisplayItem,
                        FolderCategory = SelectedFolder.FolderCategories,
                        MailboxName = SelectedMailbox?.MailboxName,
                        IsDefaultAccount = SelectedMailbox?.IsDefaultMailbox ?? false
                    };
                    Response response = P2FDataAccessService.CreateAddressBook(book.Name, book.AddressBookType, null);
                    if (response.Success)
                    {
                        // The credential is registered only when creation succeeds, so a failed
                        // book leaves no entry for the StoredName lookups.
                        GlobalData.OutlookExchangeAddressBookCredentailsInfo.Add(credential);
                    }

                    return response;
                default:
                    return P2FDataAccessService.CreateAddressBook(BookName, AddressBookType.Local, null);
            }
        }

        /// <summary>
        /// Asks again for the Exchange sign-in of a linked book; true once connected.
        /// </summary>
        private static bool AskExchangeCredential(OutlookExchangeCredential credential)
        {
            var window = new ExchangeCredential(credential);
            window.ShowDialogWindow();
            // ShowDialogWindow returns once the dialog closes. The result is read from the view
            // model the window created.
            return ((ExchangeCredentialViewModel)window.DataContext).HasConnected;
        }
    }
}
