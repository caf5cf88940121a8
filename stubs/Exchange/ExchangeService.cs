// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices) together with the Exchange
// server it talks to. Only the types and members that DorroVo calls are here. Mailboxes, their
// contact folders and contacts, and the directory (mailboxes and public groups) are kept in
// exchange.xml in the folder named by the EXCHANGE_STANDIN_DIR environment variable (default:
// %APPDATA%\ExchangeStandIn). Every call checks the credentials against that file and reads or
// writes it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    /// <summary>
    /// Every call here works against exchange.xml, and two checks it makes are worth knowing. Only
    /// WebCredentials are accepted, so OAuthCredentials always give a 401. The Autodiscover
    /// callback is never called.
    /// </summary>
    public class AutodiscoverLocalException : Exception
    {
        public AutodiscoverLocalException(string message) : base(message) { }
    }
}

namespace Microsoft.Exchange.WebServices.Data
{
    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

    public interface ITraceListener
    {
        void Trace(string traceType, string traceMessage);
    }

    public enum TraceFlags { None = 0, All = -1 }

    public abstract class ExchangeCredentials
    {
        public static implicit operator ExchangeCredentials(NetworkCredential credentials)
        {
            return new WebCredentials(credentials);
        }
    }

    public class WebCredentials : ExchangeCredentials
    {
        public WebCredentials(NetworkCredential credentials) { Credentials = credentials; }
        public NetworkCredential Credentials { get; private set; }
    }

    public class OAuthCredentials : ExchangeCredentials
    {
        public OAuthCredentials(string token) { Token = token; }
        public string Token { get; private set; }
    }

    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(string message) : base(message) { }
    }

    public class ServiceResponseException : Exception
    {
        public ServiceResponseException(string message) : base(message) { }
    }

    public class ExchangeService
    {
        /// <summary>
        /// Timeout and the trace settings below are only stored, and nothing here waits on a timer
        /// or writes to TraceListener. EWS, by contrast, traces requests and responses when
        /// TraceEnabled is set.
        /// </summary>
        public int Timeout { get; set; }
        public Uri Url { get; set; }
        public ExchangeCredentials Credentials { get; set; }
        public ITraceListener TraceListener { get; set; }
        public TraceFlags TraceFlags { get; set; }
        public bool TraceEnabled { get; set; }

        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            // No Autodiscover lookup happens, and the redirection callback is never called. The
            // URL is built from the address's domain once the mailbox exists in exchange.xml and
            // the credentials match, while EWS calls the callback to approve each redirection URL.
            Store store = Store.Open();
            if (store.FindMailbox(emailAddress) == null)
            {
                throw new Autodiscover.AutodiscoverLocalException("The Autodiscover service couldn't be located.");
            }
            store.Authenticate(this);
            Url = new Uri("https://" + emailAddress.Substring(emailAddress.IndexOf('@') + 1) + "/EWS/Exchange.asmx");
        }

        public FindItemsResults<Item> FindItems(WellKnownFolderName parentFolderName, ItemView view)
        {
            return FindItems(parentFolderName, null, view);
        }

        public FindItemsResults<Item> FindItems(WellKnownFolderName parentFolderName, SearchFilter searchFilter, ItemView view)
        {
            XElement folder = Store.Open().Authenticate(this).Element("Folder");
            return FindItems(folder, searchFilter, view);
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, ItemView view)
        {
            return FindItems(Store.Open().Folder(this, parentFolderId.UniqueId), null, view);
        }

        internal FindItemsResults<Item> FindItems(XElement folder, SearchFilter searchFilter, ItemView view)
        {
            var matches = folder.Elements("Contact").Select(c => (Item)new Contact(this, c))
                .Where(c => searchFilter == null || searchFilter.Matches((Contact)c)).ToList();
            var result = new FindItemsResults<Item>();
            result.Items.AddRange(matches.Skip(view.Offset).Take(view.PageSize));
            result.MoreAvailable = view.Offset + view.PageSize < matches.Count;
            return result;
        }

        public FindFoldersResults FindFolders(WellKnownFolderName parentFolderName, FolderView view)
        {
            return FindFolders(Store.Open().Authenticate(this).Element("Folder"), view);
        }

        internal FindFoldersResults FindFolders(XElement parent, FolderView view)
        {
            var all = (view.Traversal == FolderTraversal.Deep ? parent.Descendants("Folder") : parent.Elements("Folder"))
                .Select(f => (Folder)(f.Attribute("Class").Value == "IPF.Contact" ? new ContactsFolder(this, f) : new Folder(this, f))).ToList();
            int start = view.OffsetBasePoint == OffsetBasePoint.End ? Math.Max(0, all.Count - view.Offset - view.PageSize) : view.Offset;
            int count = view.OffsetBasePoint == OffsetBasePoint.End ? Math.Min(view.PageSize, all.Count - view.Offset - start) : view.PageSize;
            var result = new FindFoldersResults();
            result.Folders.AddRange(all.Skip(start).Take(Math.Max(0, count)));
            result.MoreAvailable = view.OffsetBasePoint == OffsetBasePoint.End ? start > 0 : start + count < all.Count;
            return result;
        }

        /// <summary>
        /// Finds directory entries (mailboxes and groups) with a word of the name, or the address,
        /// starting with the text; at most 100 are returned, as the server does.
        /// </summary>
        public NameResolutionCollection ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails)
        {
            // searchScope and returnContactDetails are ignored, so only directory entries are
            // searched, even for ContactsOnly. Every result carries a Contact built from its
            // entry. EWS searches the contact folders for the contact scopes.
            Store store = Store.Open();
            store.Authenticate(this);
            var result = new NameResolutionCollection();
            foreach (XElement entry in store.Directory())
            {
                string name = (string)entry.Attribute("Name") ?? "";
                string address = (string)entry.Attribute("Address") ?? "";
                if (name.Split(' ').Concat(new[] { address }).Any(w => w.StartsWith(nameToResolve, StringComparison.OrdinalIgnoreCase)) && result.Count < 100)
                {
                    result.Add(new NameResolution(this, entry));
                }
            }
            return result;
        }

        public ExpandGroupResults ExpandGroup(string address)
        {
            Store store = Store.Open();
            store.Authenticate(this);
            XElement group = store.Directory().FirstOrDefault(e => e.Name == "Group" && (string)e.Attribute("Address") == address);
            if (group == null)
            {
                throw new ServiceResponseException("No group with the address " + address + " was found.");
            }
            var result = new ExpandGroupResults();
            foreach (XElement member in group.Elements("Member"))
            {
                XElement entry = store.Directory().FirstOrDefault(e => (string)e.Attribute("Address") == (string)member.Attribute("Address"));
                result.Members.Add(new EmailAddress((string)entry?.Attribute("Name"), (string)member.Attribute("Address"), entry?.Name == "Group" ? MailboxType.PublicGroup : MailboxType.Mailbox));
            }
            return result;
        }
    }

    /// <summary>
    /// The server side: exchange.xml with its Mailbox and Group elements.
    /// </summary>
    internal class Store
    {
        private readonly string file;
        private readonly XDocument document;

        private Store(string file, XDocument document)
        {
            this.file = file;
            this.document = document;
        }

        public static Store Open()
        {
            string folder = Environment.GetEnvironmentVariable("EXCHANGE_STANDIN_DIR");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ExchangeStandIn");
            }
            string file = Path.Combine(folder, "exchange.xml");
            if (!File.Exists(file))
            {
                throw new ServiceRequestException("The request failed. Unable to connect to the remote server.");
            }
            return new Store(file, XDocument.Load(file));
        }

        public void Save()
        {
            document.Save(file);
        }

        public XElement FindMailbox(string address)
        {
            return document.Root.Elements("Mailbox").FirstOrDefault(m => string.Equals((string)m.Attribute("Address"), address, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerable<XElement> Directory()
        {
            return document.Root.Elements().Where(e => e.Name == "Mailbox" || e.Name == "Group");
        }

        /// <summary>
        /// Returns the mailbox of the service's credentials, or throws as the server answers 401.
        /// </summary>
        public XElement Authenticate(ExchangeService service)
        {
            // Only WebCredentials are accepted here. OAuthCredentials, which EWS sends as a bearer
            // token, always end in the 401 below.
            NetworkCredential credentials = (service.Credentials as WebCredentials)?.Credentials;
            XElement mailbox = credentials == null ? null : FindMailbox(credentials.UserName);
            if (mailbox == null || (string)mailbox.Attribute("Password") != credentials.Password)
            {
                throw new ServiceRequestException("The request failed. The remote server returned an error: (401) Unauthorized.");
            }
            if (mailbox.Element("Folder") == null)
            {
                mailbox.Add(new XElement("Folder", new XAttribute("Id", Guid.NewGuid().ToString()), new XAttribute("Name", "Contacts"), new XAttribute("Class", "IPF.Contact")));
            }
            return mailbox;
        }

        public XElement Folder(ExchangeService service, string id)
        {
            XElement folder = Authenticate(service).Descendants("Folder").FirstOrDefault(f => (string)f.Attribute("Id") == id);
            if (folder == null)
            {
                throw new ServiceResponseException("The specified folder could not be found in the store.");
            }
            return folder;
        }
    }
}
