/*
 * Keeps an address book as two XML files in one folder and performs every contact operation as
 * read the whole list, change it, write it back. Nothing is cached: each call re-reads
 * Contacts.xml, and each write also rewrites ContactStore.xml so that LastModified follows the
 * contacts. The folder is held only in memory, so Load or SetLocation must run before any contact
 * method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace ContactStoreProvider
{
    /// <summary>
    /// A contact store kept in a folder: ContactStore.xml holds the store itself and Contacts.xml
    /// its contacts. The location is that folder.
    /// </summary>
    public class LocalContactStore : IContactStore
    {
        public const string StoreFileName = "ContactStore.xml";
        public const string ContactsFileName = "Contacts.xml";

        /// <summary>
        /// Not a public property, so XmlSerializer never writes or reads it; Load sets it after
        /// deserializing.
        /// </summary>
        private string location;

        public bool CanAddContacts { get; set; }
        public bool CanDelete { get; set; }
        public bool CanDeleteContacts { get; set; }
        public bool CanModifyContacts { get; set; }
        public string ContactStoreId { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime LastModified { get; set; }
        public string Name { get; set; }
        public int Version { get; set; }

        /// <summary>
        /// Read-only, so XmlSerializer skips it. Each call loads and parses Contacts.xml to count
        /// the entries.
        /// </summary>
        public int Records { get { return ReadContacts().Count; } }

        public void SetLocation(string path)
        {
            location = path;
        }

        public string GetLocation()
        {
            return location;
        }

        public Contact AddContact(Contact contact)
        {
            AddContacts(new List<Contact> { contact });
            return contact;
        }

        public void AddContacts(List<Contact> contacts)
        {
            List<Contact> stored = ReadContacts();
            foreach (Contact contact in contacts)
            {
                // A contact that arrives without an id gets a new GUID. An id that is already in
                // the file is added again as a second entry.
                if (string.IsNullOrEmpty(contact.ContactId))
                {
                    contact.ContactId = Guid.NewGuid().ToString();
                }
                contact.IsDirty = false;
                stored.Add(contact);
            }
            WriteContacts(stored);
        }

        public void DeleteContact(Contact contact)
        {
            List<Contact> stored = ReadContacts();
            // Matches by ContactId and removes every entry with that id; an unknown id just
            // rewrites the file unchanged.
            stored.RemoveAll(c => c.ContactId == contact.ContactId);
            WriteContacts(stored);
        }

        public void DeleteAllContact()
        {
            WriteContacts(new List<Contact>());
        }

        public Contact GetContact(string contactId)
        {
            return ReadContacts().FirstOrDefault(c => c.ContactId == contactId);
        }

        public List<Contact> ListContacts()
        {
            // Sorted by Name with the default comparer, so contacts with null names come first.
            return ReadContacts().OrderBy(c => c.Name).ToList();
        }

        public void SaveContact(Contact contact)
        {
            List<Contact> stored = ReadContacts();
            // Because the replacement is by id, only a contact already in the file can be saved; a
            // new one must go through AddContact. An id that is not found raises
            // CannotModifyContactException carrying the name.
            int index = stored.FindIndex(c => c.ContactId == contact.ContactId);
            if (index < 0)
            {
                throw new CannotModifyContactException(contact.Name);
            }
            stored[index] = contact;
            contact.IsDirty = false;
            WriteContacts(stored);
        }

        /// <summary>
        /// Writes ContactStore.xml, and an empty Contacts.xml when there is none yet.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(location);
            Write(Path.Combine(location, StoreFileName), this);
            if (!File.Exists(Path.Combine(location, ContactsFileName)))
            {
                WriteContacts(new List<Contact>());
            }
        }

        public static LocalContactStore Load(string folder)
        {
            LocalContactStore store = Read<LocalContactStore>(Path.Combine(folder, StoreFileName));
            // The location comes from the folder argument rather than from the XML, so a copied
            // folder loads with its own path.
            store.SetLocation(folder);
            return store;
        }

        private List<Contact> ReadContacts()
        {
            string file = Path.Combine(location, ContactsFileName);
            if (!File.Exists(file))
            {
                return new List<Contact>();
            }
            List<Contact> contacts = Read<Contacts>(file).ContactList;
            // Deserializing runs the property setters, which mark each contact dirty; clearing the
            // flag makes freshly read contacts clean.
            contacts.ForEach(c => c.IsDirty = false);
            return contacts;
        }

        private void WriteContacts(List<Contact> contacts)
        {
            // Contacts.xml is written first, then LastModified changes and ContactStore.xml is
            // rewritten. A failure between the two writes leaves the contacts saved with the old
            // time.
            Directory.CreateDirectory(location);
            Write(Path.Combine(location, ContactsFileName), new Contacts { ContactList = contacts });
            LastModified = DateTime.Now;
            Write(Path.Combine(location, StoreFileName), this);
        }

        internal static T Read<T>(string file)
        {
            // FileShare.ReadWrite lets the read succeed while another process holds the file open
            // for writing.
            using (var reader = new StreamReader(File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        internal static void Write<T>(string file, T value)
        {
            // With append set to false the file is truncated, so each write replaces the whole
            // file.
            using (var writer = new StreamWriter(file, false))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
            }
        }
    }
}
