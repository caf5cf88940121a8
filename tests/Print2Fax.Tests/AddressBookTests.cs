/*
 * Exercises address books through the static P2FDataAccessService methods: creating, listing,
 * editing and deleting a local book; creating a book in a chosen folder and linking it again from
 * there; the error messages for rejected input; and CSV export. Each test starts on an empty
 * application-data folder, so the only books present are the ones the test creates.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using P2FDataAccess;
using P2FModels;
using Xunit;

namespace Print2Fax.Tests
{
    /// <summary>
    /// Address books through P2FDataAccessService, as the program calls it. %APPDATA% is a
    /// fresh folder for each test.
    /// </summary>
    [Collection("AppData")]
    public class AddressBookTests : IDisposable
    {
        private readonly string appData = Path.Combine(Path.GetTempPath(), "p2f-appdata-" + Guid.NewGuid().ToString("N"));

        public AddressBookTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
        }

        public void Dispose()
        {
            if (Directory.Exists(appData)) Directory.Delete(appData, true);
        }

        [Fact]
        public void CreateListAddEditAndDeleteALocalBook()
        {
            // A Local book needs no folder, so the location is null.
            Assert.True(P2FDataAccessService.CreateAddressBook("Clients", AddressBookType.Local, null).Success);
            Assert.Equal("Added", P2FDataAccessService.AddToAddressBook("Ann Lee", "Acme", "5551234", "Clients"));
            // The name and company differ from the row above only in letter case and the fax
            // number matches, so the add is refused and the book keeps 2 records.
            Assert.Equal("Exist", P2FDataAccessService.AddToAddressBook("ann lee", "ACME", "5551234", "Clients"));
            P2FDataAccessService.AddToAddressBook("Bob Ray", "Ray Ltd", "5552000", "Clients");

            Assert.True(P2FDataAccessService.IsAddressBookExist("Clients"));
            Assert.Equal(new[] { "Clients" }, P2FDataAccessService.PopulateAddressBookNames());
            AddressBook book = P2FDataAccessService.GetAddressBooks().AddressBooks.Single();
            // Records is 2 because the duplicate at the "Exist" call was not stored.
            Assert.Equal(new object[] { "Clients", AddressBookType.Local, 2 }, new object[] { book.Name, book.AddressBookType, book.Records });

            DataTable table = P2FDataAccessService.PopulateAddressBookContacts("Clients");
            // Rows are found by the "Name" column and changed in place; this edit, the delete and
            // the add below are persisted together by the single save.
            table.Rows.Cast<DataRow>().Single(r => (string)r["Name"] == "Ann Lee")["Fax Number"] = "5550000";
            table.Rows.Cast<DataRow>().Single(r => (string)r["Name"] == "Bob Ray").Delete();
            // Values are positional: the first column gets an empty string, then name, company and
            // fax number follow; the read-back shows the second and fourth values as Name and Fax
            // Number.
            table.Rows.Add("", "Cy Dee", "Dee Co", "5553000");
            Assert.True(AddressBookConfig.SaveContactStoreDataTable(table, false, null).Success);

            var rows = P2FDataAccessService.PopulateAddressBookContacts("Clients").Rows.Cast<DataRow>()
                .Select(r => r["Name"] + "|" + r["Fax Number"]).ToList();
            // Bob Ray is gone, Ann Lee carries the edited number, and Cy Dee was added, in that
            // order.
            Assert.Equal(new[] { "Ann Lee|5550000", "Cy Dee|5553000" }, rows);

            Assert.True(P2FDataAccessService.DeleteAddressBook("Clients"));
            Assert.False(P2FDataAccessService.IsAddressBookExist("Clients"));
        }

        [Fact]
        public void ABookInASharedFolderIsCreatedThenLinkedFromThatFolder()
        {
            string shared = Path.Combine(appData, "share");
            // An Imported book with a folder is created inside that folder, and
            // GetAddressBookContactsRootPath returns the folder as given.
            Assert.True(P2FDataAccessService.CreateAddressBook("Team", AddressBookType.Imported, shared).Success);
            P2FDataAccessService.AddToAddressBook("Ann Lee", "Acme", "5551234", "Team");
            Assert.Equal(shared, P2FDataAccessService.GetAddressBookContactsRootPath("Team"));
            // Deleting the book removes it from the list but leaves its contacts in the folder;
            // the link below relies on that.
            Assert.True(P2FDataAccessService.DeleteAddressBook("Team"));

            // Linking a Shared folder passes an empty name; the book takes its name "Team", its
            // type Imported and its record count from the store found at share/Team.
            Assert.True(P2FDataAccessService.CreateAddressBook("", AddressBookType.Shared, Path.Combine(shared, "Team")).Success);
            AddressBook book = P2FDataAccessService.GetAddressBooks().AddressBooks.Single();
            Assert.Equal(new object[] { "Team", AddressBookType.Imported, 1 }, new object[] { book.Name, book.AddressBookType, book.Records });
        }

        [Fact]
        public void HarmlessMistakesAreReported()
        {
            P2FDataAccessService.CreateAddressBook("Clients", AddressBookType.Local, null);
            Assert.Equal("Address book already exists", P2FDataAccessService.CreateAddressBook("Clients", AddressBookType.Local, null).Message);
            Assert.Equal("Address book name cannot be empty", P2FDataAccessService.CreateAddressBook("", AddressBookType.Local, null).Message);
            // The fresh application-data folder holds no contacts, so it cannot be linked.
            Assert.Equal("File location does not contain contacts", P2FDataAccessService.CreateAddressBook("", AddressBookType.Shared, appData).Message);
            // Export with an empty file path fails rather than writing a file.
            Assert.False(P2FDataAccessService.ExportContacts("", P2FDataAccessService.PopulateAddressBookContacts("Clients")).Success);
        }

        [Fact]
        public void ExportWritesTheContactsAsCsv()
        {
            P2FDataAccessService.CreateAddressBook("Clients", AddressBookType.Local, null);
            // The company contains a comma so that the check below covers field quoting.
            P2FDataAccessService.AddToAddressBook("Ann Lee", "Acme, Inc", "5551234", "Clients");
            string bookFile = Path.Combine(appData, "book.csv");
            string contactsFile = Path.Combine(appData, "contacts.csv");

            Assert.True(P2FDataAccessService.ExportAddressBook(bookFile, "Clients").Success);
            Assert.True(P2FDataAccessService.ExportContacts(contactsFile, P2FDataAccessService.PopulateAddressBookContacts("Clients")).Success);

            foreach (string file in new[] { bookFile, contactsFile })
            {
                // Both export routes write the same file: a header row, then every field in double
                // quotes, so "Acme, Inc" stays one field.
                Assert.Equal(new[] { "\"Name\",\"Company\",\"Fax Number\"", "\"Ann Lee\",\"Acme, Inc\",\"5551234\"" }, File.ReadAllLines(file));
            }
        }
    }
}
