// Stand-in for the EWS Managed API: folders, items, contacts, views, search filters and the
// directory results DorroVo reads. Contacts and folders are elements of the stand-in's
// exchange.xml (see ExchangeService.cs); Save, Update and Delete write that file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum WellKnownFolderName { Contacts }
    public enum BasePropertySet { IdOnly, FirstClassProperties }
    public enum MapiPropertyType { Boolean, Integer, String, Binary }
    public enum FolderTraversal { Shallow, Deep }
    public enum OffsetBasePoint { Beginning, End }
    public enum ResolveNameSearchLocation { DirectoryOnly, DirectoryThenContacts, ContactsOnly, ContactsThenDirectory }
    public enum PhoneNumberKey { BusinessFax, BusinessPhone, MobilePhone }
    public enum EmailAddressKey { EmailAddress1, EmailAddress2, EmailAddress3 }
    public enum ConflictResolutionMode { NeverOverwrite, AutoResolve, AlwaysOverwrite }
    public enum DeleteMode { HardDelete, SoftDelete, MoveToDeletedItems }
    public enum LogicalOperator { And, Or }
    public enum MailboxType { Unknown, OneOff, Mailbox, PublicFolder, PublicGroup, ContactGroup, Contact }

    public class PropertyDefinitionBase
    {
        internal PropertyDefinitionBase(string name) { Name = name; }
        internal string Name { get; private set; }
    }

    public class PropertyDefinition : PropertyDefinitionBase
    {
        internal PropertyDefinition(string name) : base(name) { }
    }

    public class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType) : base("0x" + tag.ToString("X4")) { }
    }

    public static class FolderSchema
    {
        public static readonly PropertyDefinition ParentFolderId = new PropertyDefinition("ParentFolderId");
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("Name");
        public static readonly PropertyDefinition FolderClass = new PropertyDefinition("Class");
        public static readonly PropertyDefinition TotalCount = new PropertyDefinition("TotalCount");
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinition StoreEntryId = new PropertyDefinition("StoreEntryId");
    }

    public static class ContactSchema
    {
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("DisplayName");
        public static readonly PropertyDefinition BusinessFax = new PropertyDefinition("BusinessFax");
    }

    public class PropertySet : List<PropertyDefinitionBase>
    {
        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties)
        {
            // basePropertySet is dropped, so the set holds only the additional properties. In EWS
            // they are added to IdOnly or FirstClassProperties.
            AddRange(additionalProperties);
        }
    }

    public class ItemView
    {
        public ItemView(int pageSize) : this(pageSize, 0) { }
        public ItemView(int pageSize, int offset) { PageSize = pageSize; Offset = offset; }
        public int PageSize { get; set; }
        public int Offset { get; set; }
        public PropertySet PropertySet { get; set; }
    }

    public class FolderView
    {
        public FolderView(int pageSize, int offset) : this(pageSize, offset, OffsetBasePoint.Beginning) { }
        public FolderView(int pageSize, int offset, OffsetBasePoint offsetBasePoint)
        {
            PageSize = pageSize;
            Offset = offset;
            OffsetBasePoint = offsetBasePoint;
        }
        public int PageSize { get; set; }
        public int Offset { get; set; }
        public OffsetBasePoint OffsetBasePoint { get; set; }
        public PropertySet PropertySet { get; set; }
        public FolderTraversal Traversal { get; set; }
    }

    public abstract class SearchFilter
    {
        internal abstract bool Matches(Contact contact);

        public class IsEqualTo : SearchFilter
        {
            private readonly PropertyDefinitionBase property;
            private readonly object value;

            public IsEqualTo(PropertyDefinitionBase propertyDefinition, object value)
            {
                property = propertyDefinition;
                this.value = value;
            }

            internal override bool Matches(Contact contact)
            {
                // Contact.Read gives the business fax for BusinessFax and the display name for
                // every other property. A filter on any other property, extended ones included,
                // therefore compares against DisplayName, while EWS compares the named property.
                return string.Equals(contact.Read(property.Name), Convert.ToString(value), StringComparison.OrdinalIgnoreCase);
            }
        }

        public class SearchFilterCollection : SearchFilter
        {
            private readonly LogicalOperator logicalOperator;
            private readonly SearchFilter[] filters;

            public SearchFilterCollection(LogicalOperator logicalOperator, params SearchFilter[] searchFilters)
            {
                this.logicalOperator = logicalOperator;
                filters = searchFilters;
            }

            internal override bool Matches(Contact contact)
            {
                return logicalOperator == LogicalOperator.And ? filters.All(f => f.Matches(contact)) : filters.Any(f => f.Matches(contact));
            }
        }
    }

    public class ItemId
    {
        public ItemId(string uniqueId) { UniqueId = uniqueId; }
        public string UniqueId { get; private set; }
        public override string ToString() { return UniqueId; }
    }

    public class FolderId : ItemId
    {
        public FolderId(string uniqueId) : base(uniqueId) { }
    }

    public class FindItemsResults<TItem> : IEnumerable<TItem>
    {
        public Collection<TItem> Items { get; } = new Collection<TItem>();
        public bool MoreAvailable { get; internal set; }
        public IEnumerator<TItem> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class FindFoldersResults : IEnumerable<Folder>
    {
        public Collection<Folder> Folders { get; } = new Collection<Folder>();
        public bool MoreAvailable { get; internal set; }
        public IEnumerator<Folder> GetEnumerator() { return Folders.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    internal static class CollectionExtensions
    {
        public static void AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items) collection.Add(item);
        }
    }

    public class Folder
    {
        protected readonly ExchangeService service;
        internal XElement element;

        internal Folder(ExchangeService service, XElement element)
        {
            this.service = service;
            this.element = element;
        }

        public FolderId Id { get { return new FolderId((string)element.Attribute("Id")); } }
        public string DisplayName { get { return (string)element.Attribute("Name"); } }
        public string FolderClass { get { return (string)element.Attribute("Class"); } }
        public int TotalCount { get { return element.Elements("Contact").Count(); } }

        public FindItemsResults<Item> FindItems(ItemView view)
        {
            return service.FindItems(Id, view);
        }

        public FindFoldersResults FindFolders(FolderView view)
        {
            return service.FindFolders(Store.Open().Folder(service, Id.UniqueId), view);
        }

        /// <summary>
        /// Reads the folder again from the server.
        /// </summary>
        public void Load()
        {
            element = Store.Open().Folder(service, Id.UniqueId);
        }
    }

    public class ContactsFolder : Folder
    {
        internal ContactsFolder(ExchangeService service, XElement element) : base(service, element) { }

        public static ContactsFolder Bind(ExchangeService service, WellKnownFolderName name)
        {
            return new ContactsFolder(service, Store.Open().Authenticate(service).Element("Folder"));
        }
    }

    public class Item
    {
        protected readonly ExchangeService service;

        internal Item(ExchangeService service) { this.service = service; }

        public ItemId Id { get; internal set; }

        public bool TryGetProperty<T>(PropertyDefinitionBase propertyDefinition, out T propertyValue)
        {
            // This always returns false with the default value, so no property, extended or not,
            // is ever read here. EWS returns the value of a loaded property.
            propertyValue = default(T);
            return false;
        }
    }

    public class PhoneNumberDictionary
    {
        private readonly Dictionary<PhoneNumberKey, string> numbers = new Dictionary<PhoneNumberKey, string>();

        public string this[PhoneNumberKey key]
        {
            get { return numbers[key]; }
            set { numbers[key] = value; }
        }

        public bool TryGetValue(PhoneNumberKey key, out string phoneNumber)
        {
            return numbers.TryGetValue(key, out phoneNumber);
        }
    }

    public class EmailAddressDictionary
    {
        internal readonly Dictionary<EmailAddressKey, EmailAddress> addresses = new Dictionary<EmailAddressKey, EmailAddress>();

        public bool TryGetValue(EmailAddressKey key, out EmailAddress emailAddress)
        {
            return addresses.TryGetValue(key, out emailAddress);
        }
    }

    public class Contact : Item
    {
        public Contact(ExchangeService service) : base(service) { }

        internal Contact(ExchangeService service, XElement element) : base(service)
        {
            Id = element.Attribute("Id") == null ? null : new ItemId((string)element.Attribute("Id"));
            DisplayName = (string)element.Attribute("DisplayName");
            GivenName = (string)element.Attribute("GivenName");
            Surname = (string)element.Attribute("Surname");
            CompanyName = (string)element.Attribute("CompanyName");
            if (element.Attribute("Email") != null)
            {
                EmailAddresses.addresses[EmailAddressKey.EmailAddress1] = new EmailAddress(DisplayName, (string)element.Attribute("Email"), Data.MailboxType.Contact);
            }
            if (element.Attribute("BusinessFax") != null)
            {
                PhoneNumbers[PhoneNumberKey.BusinessFax] = (string)element.Attribute("BusinessFax");
            }
        }

        public string DisplayName { get; set; }
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public string CompanyName { get; set; }
        public PhoneNumberDictionary PhoneNumbers { get; } = new PhoneNumberDictionary();
        public EmailAddressDictionary EmailAddresses { get; } = new EmailAddressDictionary();

        internal string Read(string property)
        {
            string fax;
            return property == "BusinessFax" ? (PhoneNumbers.TryGetValue(PhoneNumberKey.BusinessFax, out fax) ? fax : null) : DisplayName;
        }

        public void Save()
        {
            Store store = Store.Open();
            Save(store, store.Authenticate(service).Element("Folder"));
        }

        public void Save(FolderId parentFolderId)
        {
            Store store = Store.Open();
            Save(store, store.Folder(service, parentFolderId.UniqueId));
        }

        private void Save(Store store, XElement folder)
        {
            // Each call gets a new Id and adds another element, so saving a contact that is
            // already saved stores a copy. EWS refuses Save on an item that already has an Id.
            Id = new ItemId(Guid.NewGuid().ToString());
            var element = new XElement("Contact", new XAttribute("Id", Id.UniqueId));
            Write(element);
            folder.Add(element);
            store.Save();
        }

        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            // conflictResolutionMode is ignored and no change key is compared, so an update always
            // overwrites the stored contact. EWS can reject an update under NeverOverwrite.
            Store store = Store.Open();
            Write(Find(store));
            store.Save();
        }

        public void Delete(DeleteMode deleteMode)
        {
            // deleteMode is ignored and the element is always removed from exchange.xml. No
            // Deleted Items copy is kept, even for MoveToDeletedItems or SoftDelete as in EWS.
            Store store = Store.Open();
            Find(store).Remove();
            store.Save();
        }

        private XElement Find(Store store)
        {
            XElement element = Id == null ? null : store.Authenticate(service).Descendants("Contact").FirstOrDefault(c => (string)c.Attribute("Id") == Id.UniqueId);
            if (element == null)
            {
                throw new ServiceResponseException("The specified object was not found in the store.");
            }
            return element;
        }

        private void Write(XElement element)
        {
            // Email addresses are not written, so Save stores none and Update leaves the element's
            // existing Email attribute as it was. EWS saves the contact's EmailAddresses.
            string fax;
            element.SetAttributeValue("DisplayName", DisplayName);
            element.SetAttributeValue("GivenName", GivenName);
            element.SetAttributeValue("Surname", Surname);
            element.SetAttributeValue("CompanyName", CompanyName);
            element.SetAttributeValue("BusinessFax", PhoneNumbers.TryGetValue(PhoneNumberKey.BusinessFax, out fax) ? fax : null);
        }
    }

    public class EmailAddress
    {
        public EmailAddress(string name, string address, MailboxType mailboxType)
        {
            Name = name;
            Address = address;
            MailboxType = mailboxType;
        }

        public string Name { get; set; }
        public string Address { get; set; }
        public MailboxType? MailboxType { get; set; }
        public ItemId Id { get; set; }
    }

    public class NameResolution
    {
        internal NameResolution(ExchangeService service, XElement entry)
        {
            Mailbox = new EmailAddress((string)entry.Attribute("Name"), (string)entry.Attribute("Address"),
                entry.Name == "Group" ? Data.MailboxType.PublicGroup : Data.MailboxType.Mailbox);
            Contact = new Contact(service, new XElement("Contact",
                new XAttribute("DisplayName", Mailbox.Name ?? ""),
                new XAttribute("CompanyName", (string)entry.Attribute("Company") ?? ""),
                new XAttribute("Email", Mailbox.Address ?? ""),
                entry.Attribute("Fax") == null ? null : new XAttribute("BusinessFax", (string)entry.Attribute("Fax"))));
        }

        public Contact Contact { get; private set; }
        public EmailAddress Mailbox { get; private set; }
    }

    public class NameResolutionCollection : List<NameResolution>
    {
    }

    public class ExpandGroupResults
    {
        public Collection<EmailAddress> Members { get; } = new Collection<EmailAddress>();
    }
}
