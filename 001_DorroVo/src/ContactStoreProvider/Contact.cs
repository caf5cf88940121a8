/*
 * Defines the contact record that LocalContactStore persists, the Contacts wrapper that
 * XmlSerializer writes to Contacts.xml, the exception that SaveContact throws for an unknown
 * contact, and a factory for new local stores. Contact tracks edits through IsDirty, which the
 * store clears whenever it reads or writes contacts.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ContactStoreProvider
{
    /// <summary>
    /// An address book entry. A changed name, company or fax number marks it dirty.
    /// </summary>
    public class Contact
    {
        private string name;
        private string company;
        private string faxNumber;

        public string ContactId { get; set; }
        public string Name { get { return name; } set { SetField(ref name, value); } }
        public string Company { get { return company; } set { SetField(ref company, value); } }
        public string FaxNumber { get { return faxNumber; } set { SetField(ref faxNumber, value); } }

        /// <summary>
        /// Not written to XML, so the flag exists only in memory until the store next reads or
        /// writes this contact.
        /// </summary>
        [XmlIgnore]
        public bool IsDirty { get; set; }

        /// <summary>
        /// Uses string !=, an ordinal value comparison, so assigning the same text leaves IsDirty
        /// alone, while changing null to empty counts as a change. Nothing here ever clears the
        /// flag.
        /// </summary>
        private void SetField(ref string field, string value)
        {
            if (field != value)
            {
                field = value;
                IsDirty = true;
            }
        }
    }

    /// <summary>
    /// The contents of Contacts.xml.
    /// </summary>
    public class Contacts
    {
        public List<Contact> ContactList { get; set; } = new List<Contact>();
    }

    public class CannotModifyContactException : Exception
    {
        public CannotModifyContactException(string message) : base(message)
        {
        }
    }

    public static class ContactStoreFactory
    {
        /// <summary>
        /// Gives the new store a fresh GUID id, the current Windows user, local-time dates, version
        /// 1 and every permission. Name and location stay unset, so the caller must set Name before
        /// a provider's Create, which builds the folder path from it.
        /// </summary>
        public static IContactStore NewLocalContactStore()
        {
            return new LocalContactStore
            {
                ContactStoreId = Guid.NewGuid().ToString(),
                CreatedBy = Environment.UserName,
                CreatedDate = DateTime.Now,
                LastModified = DateTime.Now,
                Version = 1,
                CanAddContacts = true,
                CanDelete = true,
                CanDeleteContacts = true,
                CanModifyContacts = true
            };
        }
    }
}
