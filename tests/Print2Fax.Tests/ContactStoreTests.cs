/*
 * Writes contacts to a local contact store in a temporary folder and reads them back after
 * reopening it from that folder. The second test checks that saving a contact the store does not
 * hold fails.
 */
using System;
using System.IO;
using System.Linq;
using ContactStoreProvider;
using Xunit;

namespace Print2Fax.Tests
{
    public class ContactStoreTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "p2f-store-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        [Fact]
        public void ContactsAddedChangedAndDeletedAreReadBackAfterReopening()
        {
            IContactStore store = ContactStoreFactory.NewLocalContactStore();
            store.Name = "Clients";
            // SetLocation points the store at the test folder; Save is called through the concrete
            // LocalContactStore type.
            store.SetLocation(folder);
            ((LocalContactStore)store).Save();

            Contact ann = store.AddContact(new Contact { Name = "Ann Lee", Company = "Acme", FaxNumber = "5551234" });
            store.AddContacts(new[] { new Contact { Name = "Bob Ray", Company = "", FaxNumber = "5559876" } }.ToList());
            ann.FaxNumber = "5550000";
            // Changing a field of a stored contact marks it dirty until it is saved.
            Assert.True(ann.IsDirty);
            store.SaveContact(ann);
            store.DeleteContact(store.ListContacts().Single(c => c.Name == "Bob Ray"));

            // Loading from the folder alone restores the name and the contacts, so everything the
            // test did was persisted.
            IContactStore reopened = LocalContactStore.Load(folder);
            Assert.Equal("Clients", reopened.Name);
            Contact stored = Assert.Single(reopened.ListContacts());
            Assert.Equal(new[] { "Ann Lee", "Acme", "5550000" }, new[] { stored.Name, stored.Company, stored.FaxNumber });
            // A contact read from disk starts clean.
            Assert.False(stored.IsDirty);
            Assert.Equal(1, reopened.Records);
        }

        [Fact]
        public void SavingAContactThatIsNotStoredFails()
        {
            IContactStore store = ContactStoreFactory.NewLocalContactStore();
            store.SetLocation(folder);
            // A contact whose id is not in the store cannot be saved, so the call throws.
            Assert.Throws<CannotModifyContactException>(() => store.SaveContact(new Contact { ContactId = "missing", Name = "Nobody" }));
        }
    }
}
