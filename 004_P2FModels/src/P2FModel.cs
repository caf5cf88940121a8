/*
 * Enumerations and string constants shared by the models: cover page formats, mail system kinds,
 * fax transport routes, dialog and contact states, email notification modes, and address book
 * sources and folder names.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace P2FModels
{
    public enum CoverPageContentType
    {
        /// <summary>
        /// Numbering starts at 1, so MHTML is 2 and TIFF 3; the default value 0 has no name.
        /// </summary>
        Word = 1,
        MHTML,
        TIFF
    }

    public enum OutlookExchangeType
    {
        Outlook,
        Exchange,
        Office365,
        /// <summary>
        /// The upper-case aliases share values with the members above, so Enum.Parse of either
        /// spelling yields the same value.
        /// </summary>
        OUTLOOK = Outlook,
        EXCHANGE = Exchange,
        OFFICE365 = Office365
    }

    public enum TransportType
    {
        emapi,
        emailclient,
        webserviceclient,
        OutlookIntegration,
        DefaultClientEmail,
        DirectSubmission,
        APIService,
        TIFF,
        EModal
    }

    public enum WindowResult { Yes, Skip, Close, SendInFax, Save }
    /// <summary>
    /// Numbering starts at 1, so Submitted is 2, Failed 3 and Sent 4; 0 has no name.
    /// </summary>
    public enum ContactStatus { InProgress = 1, Submitted, Failed, Sent }
    public enum EmailNotification { Required, Ask, None, Yes, OnceOnly, Disable }

    public static class AddressBookFolderType
    {
        public const string Contacts = "Contacts";
        public const string AllContacts = "All Contacts";
        public const string GlobalAddressList = "Global Address List";
        public const string SharedContacts = "Shared Contacts";
        public const string AllDistributionsLists = "All Distributions Lists";
        public const string GALContacts = "GAL Contacts";
        public const string RecipientCache = "Recipient Cache";
        public const string PrivateContactsGroup = "Private Contacts Group";
        public const string PublicContactsGroup = "Public Contacts Group";
        public const string PrivateGroupContactFolder = "Contact Group";
        public const string PrivateContactFolder = "Private Contact Folder";
        public const string ContactFolder = "Contact Folder";
    }

    public enum AddressBookType
    {
        Local = 0,
        Remote = 1,
        Outlook = 2,
        /// <summary>
        /// Implicit numbering continues from 2, giving LinkRemoteLocation 3, Exchange 4 and
        /// Office365 5; Imported and Shared below are aliases of 1 and 3.
        /// </summary>
        LinkRemoteLocation,
        Exchange,
        Office365,
        Imported = Remote,
        Shared = LinkRemoteLocation,
        PublicFax,
        PublicTop,
        PublicEmail,
        Contacts,
        ExchangeContacts,
        Office365Contacts
    }
}
