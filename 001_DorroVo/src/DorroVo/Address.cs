/*
 * Wraps one directory entry as a flat record of id, display name, company and fax number, read
 * from the cn, company and facsimileTelephoneNumber attributes.
 */
using System.DirectoryServices;

namespace DorroVo
{
    /// <summary>
    /// An Active Directory entry of the global address list.
    /// </summary>
    public class Address
    {
        public string ID { get; set; }
        public string DisplayName { get; set; }
        public string Company { get; set; }
        public string FaxNumber { get; set; }

        public Address(string id, string displayName, string company, string faxNumber)
        {
            ID = id;
            DisplayName = displayName;
            Company = company;
            FaxNumber = faxNumber;
        }

        public Address(DirectoryEntry entry)
            : this(entry.Guid.ToString(), Read(entry, "cn"), Read(entry, "company"), Read(entry, "facsimileTelephoneNumber"))
        {
        }

        /// <summary>
        /// An absent attribute yields an empty string rather than null, so the DirectoryEntry
        /// constructor never leaves a field null.
        /// </summary>
        private static string Read(DirectoryEntry entry, string property)
        {
            return entry.Properties.Contains(property) ? entry.Properties[property].Value.ToString() : string.Empty;
        }
    }
}
