// Stand-in for the Outlook program as Microsoft.Office.Interop.Outlook shows it: a plain
// stand-in over a local data file, outlook.xml in the folder named by the OUTLOOK_STANDIN_DIR
// environment variable (default: %APPDATA%\OutlookStandIn). The file holds the profile, its
// stores with folders, contacts and distribution lists, and the global address list. Only the
// members OutLookContactProvider calls are here; contact and list changes are written back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderInbox = 6, olFolderContacts = 10 }
    public enum OlItemType { olMailItem = 0, olContactItem = 2, olDistributionListItem = 7 }
    public enum OlFolderDisplayMode { olFolderDisplayNormal = 0 }
    public enum OlNavigationModuleType { olModuleMail = 0, olModuleContacts = 2 }
    public enum OlExchangeStoreType { olPrimaryExchangeMailbox = 0, olExchangeMailbox = 1, olExchangePublicFolder = 2, olNotExchange = 3 }

    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);

    /// <summary>
    /// The data file, read when the application starts and written on every change.
    /// </summary>
    internal class DataFile
    {
        public readonly string Path;
        public readonly XDocument Document;

        public DataFile()
        {
            string folder = Environment.GetEnvironmentVariable("OUTLOOK_STANDIN_DIR");
            if (string.IsNullOrEmpty(folder))
            {
                folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "OutlookStandIn");
            }
            Path = System.IO.Path.Combine(folder, "outlook.xml");
            if (!File.Exists(Path))
            {
                throw new InvalidOperationException("Outlook has no profile: " + Path + " is missing.");
            }
            Document = XDocument.Load(Path);
        }

        public void Save() { Document.Save(Path); }
    }

    public class Application
    {
        internal readonly DataFile Data = new DataFile();
        private NameSpace session;

        /// <summary>
        /// Nothing here ever raises ItemSend, so its handlers never run, unlike Outlook, which
        /// raises it whenever an item is sent.
        /// </summary>
        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;

        public NameSpace Session { get { return session ?? (session = new NameSpace(this)); } }
        public string DefaultProfileName { get { return (string)Data.Document.Root.Attribute("Profile"); } }
        public Explorers Explorers { get { return new Explorers(this); } }

        /// <summary>
        /// The type argument is ignored and the one session is returned for any string, where
        /// Outlook supports only "MAPI".
        /// </summary>
        public NameSpace GetNamespace(string type) { return Session; }

        public Explorer ActiveExplorer() { return new Explorer(this); }
    }

    public class NameSpace
    {
        private readonly Application application;

        internal NameSpace(Application application) { this.application = application; }

        internal XElement Root { get { return application.Data.Document.Root; } }
        internal void Save() { application.Data.Save(); }

        public NameSpace Session { get { return this; } }
        public string CurrentProfileName { get { return (string)Root.Attribute("Profile"); } }
        public Folders Folders { get { return new Folders(this, Root.Elements("Store")); } }
        public Store DefaultStore { get { return new Store(Root.Element("Store")); } }
        public Recipient CurrentUser { get { return CreateRecipient((string)Root.Attribute("CurrentUser")); } }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders folderType)
        {
            // Only the contacts value picks the Contacts folder; every other value gives the
            // folder named Inbox, unlike Outlook, which returns the default folder of the kind
            // asked for.
            string name = folderType == OlDefaultFolders.olFolderContacts ? "Contacts" : "Inbox";
            XElement folder = Root.Element("Store").Elements("Folder").FirstOrDefault(f => (string)f.Attribute("Name") == name);
            return folder == null ? null : new Folder(this, folder);
        }

        public AddressList GetGlobalAddressList()
        {
            return new AddressList(this);
        }

        public Recipient CreateRecipient(string recipientName)
        {
            XElement entry = Root.Elements("AddressEntry").FirstOrDefault(e => (string)e.Attribute("Name") == recipientName || (string)e.Attribute("Address") == recipientName);
            return new Recipient(new AddressEntry(this, entry ?? new XElement("AddressEntry", new XAttribute("Name", recipientName), new XAttribute("Type", "SMTP"))));
        }
    }

    public class Store
    {
        private readonly XElement element;
        internal Store(XElement element) { this.element = element; }
        public string DisplayName { get { return (string)element.Attribute("Name"); } }
        public OlExchangeStoreType ExchangeStoreType { get { return (OlExchangeStoreType)Enum.Parse(typeof(OlExchangeStoreType), (string)element.Attribute("Type") ?? "olNotExchange"); } }
    }

    public class Folders : IEnumerable
    {
        private readonly List<MAPIFolder> folders;

        internal Folders(NameSpace session, IEnumerable<XElement> elements)
        {
            folders = elements.Select(e => (MAPIFolder)new Folder(session, e)).ToList();
        }

        public int Count { get { return folders.Count; } }
        public MAPIFolder this[int index] { get { return folders[index - 1]; } }
        public MAPIFolder this[string name] { get { return folders.First(f => f.Name == name); } }
        public IEnumerator GetEnumerator() { return folders.GetEnumerator(); }
    }

    public class MAPIFolder
    {
        internal readonly NameSpace session;
        internal readonly XElement element;

        internal MAPIFolder(NameSpace session, XElement element)
        {
            this.session = session;
            this.element = element;
        }

        public string Name { get { return (string)element.Attribute("Name"); } }
        public OlItemType DefaultItemType { get { return Name == "Inbox" ? OlItemType.olMailItem : OlItemType.olContactItem; } }
        public Folders Folders { get { return new Folders(session, element.Elements("Folder")); } }
        public Items Items { get { return new Items(this, element.Elements().Where(e => e.Name != "Folder")); } }
        public Store Store { get { return new Store(element.AncestorsAndSelf("Store").First()); } }
    }

    public class Folder : MAPIFolder
    {
        internal Folder(NameSpace session, XElement element) : base(session, element) { }
    }

    public class Items : IEnumerable
    {
        private readonly MAPIFolder folder;
        private readonly List<object> items;

        internal Items(MAPIFolder folder, IEnumerable<XElement> elements)
        {
            this.folder = folder;
            items = elements.Select(e => e.Name == "DistList" ? (object)new DistListItem(folder.session, e) : new ContactItem(folder.session, e)).ToList();
        }

        public int Count { get { return items.Count; } }
        public dynamic this[int index] { get { return items[index - 1]; } }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }

        /// <summary>
        /// Keeps the items whose message class is the one the filter names.
        /// </summary>
        public Items Restrict(string filter)
        {
            // The filter is ignored: every Contact element of the folder is returned and
            // distribution lists are dropped, unlike Outlook, which applies the filter to the
            // items.
            return new Items(folder, folder.element.Elements("Contact"));
        }

        /// <summary>
        /// Finds the first contact whose FullName equals the name in a filter such as [FullName]='Ann'.
        /// </summary>
        public object Find(string filter)
        {
            // Only the text between the first and last quote is used, and it is always compared
            // with FullName whatever property the filter names, unlike Outlook, which evaluates
            // the whole filter; doubled quotes are undone, so [FullName]='O''Neil' looks for
            // O'Neil.
            int start = filter.IndexOf('\'');
            string name = filter.Substring(start + 1, filter.LastIndexOf('\'') - start - 1).Replace("''", "'");
            return items.OfType<ContactItem>().FirstOrDefault(c => c.FullName == name);
        }

        public object Add(object type)
        {
            // The type argument is ignored and a contact is always made, unlike Outlook, which
            // creates an item of the requested type; the new element joins the folder only when
            // Save is called.
            var element = new XElement("Contact", new XAttribute("EntryID", Guid.NewGuid().ToString("N")));
            return new ContactItem(folder.session, element, folder.element);
        }
    }

    public class ContactItem
    {
        private readonly NameSpace session;
        private readonly XElement element;
        private XElement newParent;

        internal ContactItem(NameSpace session, XElement element, XElement newParent = null)
        {
            this.session = session;
            this.element = element;
            this.newParent = newParent;
        }

        public string EntryID { get { return (string)element.Attribute("EntryID"); } }
        public string FullName { get { return (string)element.Attribute("FullName"); } set { element.SetAttributeValue("FullName", value); } }
        public string CompanyName { get { return (string)element.Attribute("CompanyName"); } set { element.SetAttributeValue("CompanyName", value); } }
        public string BusinessFaxNumber { get { return (string)element.Attribute("BusinessFaxNumber"); } set { element.SetAttributeValue("BusinessFaxNumber", value); } }
        public string Email1Address { get { return (string)element.Attribute("Email1Address") ?? ""; } }
        public string Email1DisplayName { get { return FullName + (Email1Address == "" ? "" : " (" + Email1Address + ")"); } }

        public void Save()
        {
            newParent?.Add(element);
            newParent = null;
            session.Save();
        }

        public void Delete()
        {
            element.Remove();
            session.Save();
        }
    }

    public class DistListItem
    {
        private readonly NameSpace session;
        private readonly XElement element;

        internal DistListItem(NameSpace session, XElement element)
        {
            this.session = session;
            this.element = element;
        }

        public string DLName { get { return (string)element.Attribute("DLName"); } }
        public int MemberCount { get { return element.Elements("Member").Count(); } }

        public Recipient GetMember(int index)
        {
            XElement member = element.Elements("Member").ElementAt(index - 1);
            return new Recipient(new AddressEntry(session, member));
        }

        public void RemoveMember(Recipient recipient)
        {
            element.Elements("Member").FirstOrDefault(m => (string)m.Attribute("FullName") == recipient.Name)?.Remove();
        }

        public void AddMember(Recipient recipient)
        {
            element.Add(new XElement("Member", new XAttribute("FullName", recipient.Name), new XAttribute("Email1Address", recipient.AddressEntry.Address ?? "")));
        }

        public void Save()
        {
            session.Save();
        }
    }

    public class Recipient
    {
        internal Recipient(AddressEntry addressEntry)
        {
            AddressEntry = addressEntry;
        }

        public AddressEntry AddressEntry { get; private set; }
        public string Name { get { return AddressEntry.Name; } }

        /// <summary>
        /// Resolve looks nothing up and only checks that the entry has an address, so a name
        /// matching no entry gives false, unlike Outlook, which resolves the name against the
        /// address books.
        /// </summary>
        public bool Resolve() { return AddressEntry.Address != null; }
    }

    public class AddressList
    {
        private readonly NameSpace session;
        internal AddressList(NameSpace session) { this.session = session; }
        public AddressEntries AddressEntries { get { return new AddressEntries(session, session.Root.Elements("AddressEntry")); } }
    }

    public class AddressEntries : IEnumerable
    {
        private readonly List<AddressEntry> entries;

        internal AddressEntries(NameSpace session, IEnumerable<XElement> elements)
        {
            entries = elements.Select(e => new AddressEntry(session, e)).ToList();
        }

        public int Count { get { return entries.Count; } }
        public IEnumerator GetEnumerator() { return entries.GetEnumerator(); }
    }

    /// <summary>
    /// A global address list entry; Type "EX" marks an Exchange user, "DL" a distribution list
    /// (its Member elements name the addresses in it).
    /// </summary>
    public class AddressEntry
    {
        private readonly NameSpace session;
        internal readonly XElement element;

        internal AddressEntry(NameSpace session, XElement element)
        {
            this.session = session;
            this.element = element;
        }

        public string Name { get { return (string)element.Attribute("Name") ?? (string)element.Attribute("FullName"); } }
        public string ID { get { return (string)element.Attribute("ID") ?? Address; } }
        public string Address { get { return (string)element.Attribute("Address") ?? (string)element.Attribute("Email1Address"); } }
        public string Type { get { return (string)element.Attribute("Type") ?? "SMTP"; } }

        public ExchangeUser GetExchangeUser()
        {
            return Type == "EX" ? new ExchangeUser(this, session) : null;
        }

        public ExchangeDistributionList GetExchangeDistributionList()
        {
            return Type == "DL" ? new ExchangeDistributionList(this, session) : null;
        }

        /// <summary>
        /// The contact item behind a contact group's member; null for directory entries.
        /// </summary>
        public ContactItem GetContact()
        {
            return element.Name == "Member" ? new ContactItem(session, element) : null;
        }
    }

    public class ExchangeUser
    {
        private readonly AddressEntry entry;
        private readonly NameSpace session;

        internal ExchangeUser(AddressEntry entry, NameSpace session)
        {
            this.entry = entry;
            this.session = session;
        }

        public string Name { get { return entry.Name; } }
        public string ID { get { return entry.ID; } }
        public string PrimarySmtpAddress { get { return entry.Address; } }
        public string CompanyName { get { return (string)entry.element.Attribute("CompanyName"); } }
        public string BusinessTelephoneNumber { get { return (string)entry.element.Attribute("BusinessTelephoneNumber"); } }

        public AddressEntries GetMemberOfList()
        {
            return new AddressEntries(session, session.Root.Elements("AddressEntry")
                .Where(e => (string)e.Attribute("Type") == "DL" && e.Elements("Member").Any(m => (string)m.Attribute("Address") == entry.Address)));
        }
    }

    public class ExchangeDistributionList
    {
        private readonly AddressEntry entry;
        private readonly NameSpace session;

        internal ExchangeDistributionList(AddressEntry entry, NameSpace session)
        {
            this.entry = entry;
            this.session = session;
        }

        public AddressEntries GetExchangeDistributionListMembers()
        {
            var addresses = entry.element.Elements("Member").Select(m => (string)m.Attribute("Address")).ToList();
            return new AddressEntries(session, session.Root.Elements("AddressEntry").Where(e => addresses.Contains((string)e.Attribute("Address"))));
        }
    }

    public class Explorers
    {
        private readonly Application application;
        internal Explorers(Application application) { this.application = application; }
        /// <summary>
        /// The folder and display mode are ignored and no window opens, unlike Outlook, which shows
        /// a new explorer on that folder.
        /// </summary>
        public Explorer Add(object folder, OlFolderDisplayMode displayMode) { return new Explorer(application); }
    }

    public class Explorer
    {
        private readonly Application application;
        internal Explorer(Application application) { this.application = application; }
        public NavigationPane NavigationPane { get { return new NavigationPane(application); } }
        /// <summary>
        /// Close does nothing here, unlike Outlook, which closes the explorer window.
        /// </summary>
        public void Close() { }
    }

    public class NavigationPane
    {
        private readonly Application application;
        internal NavigationPane(Application application) { this.application = application; }
        public NavigationModules Modules { get { return new NavigationModules(application); } }
    }

    public class NavigationModules
    {
        private readonly Application application;
        internal NavigationModules(Application application) { this.application = application; }
        public NavigationModule GetNavigationModule(OlNavigationModuleType moduleType)
        {
            return moduleType == OlNavigationModuleType.olModuleContacts ? new ContactsModule(application) : new NavigationModule();
        }
    }

    public class NavigationModule
    {
    }

    /// <summary>
    /// The contacts navigation groups: the NavigationGroup elements of the data file, whose Folder
    /// elements are the shared folders in them.
    /// </summary>
    public class ContactsModule : NavigationModule
    {
        private readonly Application application;
        internal ContactsModule(Application application) { this.application = application; }

        public IEnumerable NavigationGroups
        {
            get { return application.Session.Root.Elements("NavigationGroup").Select(g => new NavigationGroup(application.Session, g)).ToList(); }
        }
    }

    public class NavigationGroup
    {
        private readonly NameSpace session;
        private readonly XElement element;

        internal NavigationGroup(NameSpace session, XElement element)
        {
            this.session = session;
            this.element = element;
        }

        public string Name { get { return (string)element.Attribute("Name"); } }
        public IEnumerable NavigationFolders { get { return element.Elements("Folder").Select(f => new NavigationFolder(new Folder(session, f))).ToList(); } }
    }

    public class NavigationFolder
    {
        internal NavigationFolder(MAPIFolder folder) { Folder = folder; }
        public MAPIFolder Folder { get; private set; }
        public string DisplayName { get { return Folder.Name; } }
    }
}
