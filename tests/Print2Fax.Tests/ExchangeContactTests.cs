/*
 * Runs ExchangeContactProvider against a mailbox described in exchange.xml in a temporary folder.
 * The folder is named by EXCHANGE_STANDIN_DIR, set in the constructor and cleared on dispose. The
 * file holds one mailbox with a root Contacts folder, two subfolders (Suppliers with one contact,
 * Empty with none) and a Sales Team group with Ann as its member. The tests sign in, list folders
 * and contacts, create, update and delete contacts, query the directory, and go through
 * P2FDataAccessService's Exchange methods.
 */
using System;
using System.IO;
using System.Linq;
using DorroVo;
using Xunit;

namespace Print2Fax.Tests
{
    /// <summary>
    /// ExchangeContactProvider against the Exchange stand-in, whose mailbox file is written here.
    /// </summary>
    public class ExchangeContactTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "p2f-ews-" + Guid.NewGuid().ToString("N"));

        public ExchangeContactTests()
        {
            Directory.CreateDirectory(folder);
            // Each test gets a fresh copy of the mailbox file, so contacts one test creates are
            // not seen by another.
            File.WriteAllText(Path.Combine(folder, "exchange.xml"),
                @"<Exchange>
                    <Mailbox Address='ann@example.test' Password='secret' Name='Ann Lee' Company='Acme' Fax='5551000'>
                      <Folder Id='root' Name='Contacts' Class='IPF.Contact'>
                        <Contact Id='c1' DisplayName='Bob Ray' CompanyName='Ray Ltd' BusinessFax='5552000' Email='bob@ray.test' />
                        <Folder Id='f1' Name='Suppliers' Class='IPF.Contact'>
                          <Contact Id='c2' DisplayName='Cy Dee' CompanyName='Dee Co' BusinessFax='5553000' Email='cy@dee.test' />
                        </Folder>
                        <Folder Id='f2' Name='Empty' Class='IPF.Contact' />
                      </Folder>
                    </Mailbox>
                    <Group Address='sales@example.test' Name='Sales Team'><Member Address='ann@example.test' /></Group>
                  </Exchange>");
            Environment.SetEnvironmentVariable("EXCHANGE_STANDIN_DIR", folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("EXCHANGE_STANDIN_DIR", null);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SignInListFoldersAndCreateUpdateDeleteAContact()
        {
            // HasService reports whether the address and password were accepted.
            Assert.False(new ExchangeContactProvider("ann@example.test", "wrong").HasService);
            var provider = new ExchangeContactProvider("ann@example.test", "secret");
            Assert.True(provider.HasService);

            var folders = provider.GetExchangeFolders().Select(f => f.DisplayItem + "|" + f.FolderCategories).ToList();
            // Suppliers is listed before the root Contacts folder with a different category;
            // Empty, which holds no contacts, is not listed.
            Assert.Equal(new[] { "Suppliers|Private Contact Folder", "Contacts|Contacts" }, folders);
            Assert.Equal("Cy Dee|cy@dee.test", provider.GetPrivateContacts("Suppliers").Select(c => c.Name + "|" + c.Address).Single());
            // The "Create" action adds the contact to the folder named first, here Empty, as the
            // next assert reads back.
            provider.PrivateFoldersContacts("Empty", "", new Contact { Name = "Eve Orr", Company = "Orr", Fax = "5555000" }, "Create");
            Assert.Equal("Eve Orr", provider.GetPrivateContacts("Empty").Single().Name);

            provider.CreateContact(new Contact { Name = "Dan Fox", Company = "Fox Inc", Fax = "5554000" });
            // The contact to change is found by its old name and fax number, Dan Fox and 5554000.
            provider.UpdateContact(new Contact { Name = "Dan Fox Jr", Company = "Fox Inc", Fax = "5554001" }, "Dan Fox", "5554000");
            var contacts = provider.GetContactDetails();
            Assert.Contains(contacts, c => c.Name == "Dan Fox Jr" && c.Fax == "5554001" && c.Company == "Fox Inc");

            Assert.True(provider.DeleteContact(new Contact { Name = "Dan Fox Jr", Fax = "5554001" }).Success);
            // GetContactDetails lists the root folder only; after the delete just Bob Ray is
            // there, and the contacts in Suppliers and Empty are not included.
            Assert.Equal(new[] { "Bob Ray|bob@ray.test" }, provider.GetContactDetails().Select(c => c.Name + "|" + c.Address));
        }

        [Fact]
        public void DirectoryListsMailboxesAndThePublicGroupsOfAMember()
        {
            var provider = new ExchangeContactProvider("ann@example.test", "secret");

            var gal = provider.GetContacts();
            // Ann Lee and Sales Team each match two of the letter queries and are listed once.
            Assert.Single(gal, c => c.Name == "Ann Lee" && c.Fax == "5551000" && c.Address == "ann@example.test");
            // A group is listed for an address only when that address is one of the group's
            // members.
            Assert.Equal("Sales Team", provider.PublicDistributionGroups("ann@example.test").Single().DisplayItem);
            Assert.Empty(provider.PublicDistributionGroups("nobody@example.test"));
            Assert.Equal("Ann Lee", provider.GetPublicDistributionList("sales@example.test").Single().Name);
        }

        [Fact]
        public void ExchangeAddressBooksLoadThroughTheDataAccessService()
        {
            // GetExchangeProvider returns whether the credentials were accepted.
            Assert.False(P2FDataAccess.P2FDataAccessService.GetExchangeProvider("ann@example.test", "wrong"));
            Assert.True(P2FDataAccess.P2FDataAccessService.GetExchangeProvider("ann@example.test", "secret"));

            var folders = (System.Collections.Generic.List<P2FModels.AddressBookFolder>)P2FDataAccess.P2FDataAccessService.LoadExchangeFolders("ann@example.test", "secret").Data;
            // Through the service the root Contacts folder comes first and Suppliers second, the
            // reverse of the provider's own order.
            Assert.Equal(new[] { "Contacts", "Suppliers" }, folders.Select(f => f.DisplayItem));

            // The folder name and its category together pick which folder's contacts are loaded.
            var response = P2FDataAccess.P2FDataAccessService.LoadExchangeAddressBook("ann@example.test", "secret", "Suppliers", "Private Contact Folder");
            Assert.Equal("Cy Dee|5553000", ((System.Collections.Generic.List<P2FModels.Contact>)response.Data).Select(c => c.Name + "|" + c.Faxnumber).Single());
        }

        [Fact]
        public void UpdatingAContactThatIsNotThereCannotModify()
        {
            var provider = new ExchangeContactProvider("ann@example.test", "secret");
            var error = Assert.Throws<ContactStoreProvider.CannotModifyContactException>(
                () => provider.UpdateContact(new Contact { Name = "X" }, "Nobody", "123"));
            // The message lists the contact that was not found as a bullet with the old name and
            // fax number.
            Assert.Equal("• Nobody / 123", error.Message);
        }
    }
}
