/*
 * Declares what a contact store exposes: descriptive and permission properties, a record count,
 * and operations that add, fetch, list, save and delete Contact objects, plus a location set and
 * read as a path string.
 */
using DorroVo;
using System;
using System.Collections.Generic;

namespace ContactStoreProvider
{
    /// <summary>
    /// Contact store object.
    /// </summary>
    public interface IContactStore
    {
        bool CanAddContacts { get; set; }
        bool CanDelete { get; set; }
        bool CanDeleteContacts { get; set; }
        bool CanModifyContacts { get; set; }
        string ContactStoreId { get; set; }
        string CreatedBy { get; set; }
        DateTime CreatedDate { get; set; }
        DateTime LastModified { get; set; }
        string Name { get; set; }
        /// <summary>
        /// Records has only a getter, so callers can read the count but cannot assign it through
        /// this interface.
        /// </summary>
        int Records { get; }
        int Version { get; set; }
        Contact AddContact(Contact contact);
        void AddContacts(List<Contact> contacts);
        void DeleteContact(Contact contact);
        void DeleteAllContact();
        Contact GetContact(string contactId);
        List<Contact> ListContacts();
        void SaveContact(Contact contact);
        void SetLocation(string path);
        string GetLocation();
    }
}
