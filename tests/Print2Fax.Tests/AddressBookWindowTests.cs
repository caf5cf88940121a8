/*
 * Drives AddAddressBookViewModel, the address-book editor, through adding, editing, deleting,
 * importing and saving contacts. It also checks MainWindowViewModel, which reloads the saved books
 * and adds their contacts as recipients. One EventAggregator per test is shared by every view
 * model the test creates, so an event published here reaches the book being edited. A file named
 * by EXCHANGE_STANDIN_DIR supplies the mailbox for the Exchange case.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using DorroVo;
using P2FDataAccess;
using P2FModels;
using Prism.Events;
using Print2Fax.Service;
using Print2Fax.ViewModels;
using Xunit;

namespace Print2Fax.Tests
{
    /// <summary>
    /// The address-book window's view model and the main window's address books; %APPDATA% is a
    /// fresh folder for each test.
    /// </summary>
    [Collection("AppData")]
    public class AddressBookWindowTests : IDisposable
    {
        private readonly string appData = Path.Combine(Path.GetTempPath(), "p2f-appdata-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Shared so that the ImportContactsEvent published in the import test reaches the view
        /// model built with it.
        /// </summary>
        private readonly EventAggregator events = new EventAggregator();

        public AddressBookWindowTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
        }

        public void Dispose()
        {
            // Clears the Exchange folder variable set by the Exchange test so that later tests in
            // the same process do not read it.
            Environment.SetEnvironmentVariable("EXCHANGE_STANDIN_DIR", null);
            if (Directory.Exists(appData)) Directory.Delete(appData, true);
        }

        /// <summary>
        /// The book type is chosen from the view model's own BookTypes list, the same list the
        /// window offers, matched on its AddressBookType.
        /// </summary>
        private AddAddressBookViewModel NewBook(AddressBookType type, string name)
        {
            var book = new AddAddressBookViewModel(events);
            book.SelectedBookType = book.BookTypes.Single(t => t.AddressBookType == type);
            book.BookName = name;
            return book;
        }

        /// <summary>
        /// AddContact takes its values from the three contact fields, so they are filled first.
        /// </summary>
        private static void AddContact(AddAddressBookViewModel book, string name, string company, string faxNumber)
        {
            book.ContactName = name;
            book.ContactCompany = company;
            book.ContactFaxNumber = faxNumber;
            book.AddContact();
        }

        /// <summary>
        /// Joins name, company and fax so that a whole table compares as one string array.
        /// </summary>
        private static string[] Rows(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(r => r["Name"] + "|" + r["Company"] + "|" + r["Fax Number"]).ToArray();
        }

        [Fact]
        public void LocalAndSharedFolderBooksKeepTheirAddedEditedAndDeletedContacts()
        {
            var local = NewBook(AddressBookType.PublicFax, "Clients");
            var shared = NewBook(AddressBookType.PublicTop, "Team");
            // Giving a location makes the second book live in that folder, which the final
            // GetAddressBookContactsRootPath check confirms.
            shared.BookLocation = Path.Combine(appData, "share");
            foreach (var book in new[] { local, shared })
            {
                AddContact(book, "Ann Lee", "Acme", "5551234");
                AddContact(book, "Bob Ray", "Ray Ltd", "5552000");
                // EditContact loads row 0 (Ann Lee) into the contact fields, so the AddContact
                // that follows updates that row instead of adding one. Trace: [Ann 5551234, Bob]
                // becomes [Ann 5550000, Bob], and deleting row 1 leaves only Ann.
                book.EditContact(book.Contacts.Rows[0]);
                book.ContactFaxNumber = "5550000";
                book.AddContact();
                book.Contacts.Rows[1].Delete();
                // Save returns null on success and an error message otherwise, as the duplicate
                // check at the end shows.
                Assert.Null(book.Save());
            }

            var mainWindow = new MainWindowViewModel(new LoginService(events));
            // ReloadAddressBooks fills GlobalData.AddressBooks, from which both saved books are
            // taken.
            mainWindow.ReloadAddressBooks();
            foreach (string name in new[] { "Clients", "Team" })
            {
                AddressBook saved = GlobalData.AddressBooks.Single(b => b.Name == name);
                // Building the view model from a saved book loads that book's stored contacts.
                Assert.Equal(new[] { "Ann Lee|Acme|5550000" }, Rows(new AddAddressBookViewModel(events, saved).Contacts));
                mainWindow.SelectedAddressBook = saved;
                mainWindow.SelectedBookContact = mainWindow.BookContacts.DefaultView[0];
                // The first row of each book's contacts is added as a recipient, so two books give
                // two identical Ann Lee entries.
                mainWindow.AddBookContact();
            }

            Assert.Equal(Path.Combine(appData, "share"), P2FDataAccessService.GetAddressBookContactsRootPath("Team"));
            Assert.Equal(new[] { "Ann Lee|5550000", "Ann Lee|5550000" }, mainWindow.Recipients.Select(r => r.Name + "|" + r.Faxnumber));
            // A second book with a name already in use is refused when saved.
            Assert.Equal("Address book already exists", NewBook(AddressBookType.PublicFax, "Clients").Save());
        }

        [Fact]
        public void ImportedContactsJoinTheBookBeingEdited()
        {
            var book = NewBook(AddressBookType.PublicFax, "Clients");
            // Sets this view model as GlobalData's current book, the one the published import is
            // checked against.
            GlobalData.AddAddressBookViewModel = book;
            // Gives an empty table with the address-book columns; the first column is left null,
            // as an imported row has no id.
            DataTable imported = P2FDataAccessService.GenerateNewAddressBookContacts("AddressBook");
            imported.Rows.Add(null, "Cy Dee", "Dee Co", "5553000");

            events.GetEvent<ImportContactsEvent>().Publish(imported);
            // The imported row is part of Contacts by now, so saving writes it to the new book.
            Assert.Null(book.Save());

            Assert.Equal(new[] { "Cy Dee|Dee Co|5553000" }, Rows(P2FDataAccessService.PopulateAddressBookContacts("Clients")));
        }

        [Fact]
        public void ALinkedExchangeFolderListsItsContactsAndWritesAnAddedOneBack()
        {
            string exchange = Path.Combine(appData, "ews");
            Directory.CreateDirectory(exchange);
            File.WriteAllText(Path.Combine(exchange, "exchange.xml"),
                @"<Exchange><Mailbox Address='ann@example.test' Password='secret' Name='Ann Lee'>
                    <Folder Id='root' Name='Contacts' Class='IPF.Contact'>
                      <Folder Id='f1' Name='Suppliers' Class='IPF.Contact'><Contact Id='c2' DisplayName='Cy Dee' CompanyName='Dee Co' BusinessFax='5553000' /></Folder>
                    </Folder></Mailbox></Exchange>");
            // Makes the Exchange provider read the mailbox from this folder.
            Environment.SetEnvironmentVariable("EXCHANGE_STANDIN_DIR", exchange);

            var book = NewBook(AddressBookType.ExchangeContacts, "Suppliers");
            book.EmailID = "ann@example.test";
            book.Password = "wrong";
            // Connect returns an error message for the wrong password and null once the password
            // matches.
            Assert.NotNull(book.Connect());
            book.Password = "secret";
            Assert.Null(book.Connect());
            book.SelectedFolder = book.Folders.Single(f => f.DisplayItem == "Suppliers");
            // Copies the selected folder's contacts into Contacts, so the save stores a book
            // linked to the Suppliers folder.
            Assert.Null(book.LoadContacts());
            Assert.Null(book.Save());

            var saved = new AddAddressBookViewModel(events, P2FDataAccessService.GetAddressBooks().AddressBooks.Single());
            Assert.Equal(new[] { "Cy Dee|Dee Co|5553000" }, Rows(saved.Contacts));
            AddContact(saved, "Dan Fox", "Fox Inc", "5554000");
            // Saving the reopened Exchange book writes the new contact into the mailbox folder,
            // which the provider check below reads directly.
            Assert.Null(saved.Save());

            var stored = new ExchangeContactProvider("ann@example.test", "secret").GetPrivateContacts("Suppliers");
            Assert.Equal(new[] { "Cy Dee", "Dan Fox" }, stored.Select(c => c.Name).OrderBy(n => n));
        }
    }
}
