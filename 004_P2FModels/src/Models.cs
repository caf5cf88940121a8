/*
 * Plain data classes passed between the data access layer and the windows: contacts and address
 * books, cover pages, transports, stored mail credentials, a login exception with a numeric code,
 * and per-page and per-send options. They hold no logic beyond constructors that copy their
 * arguments.
 */
using System;
using System.Collections.Generic;

namespace P2FModels
{
    /// <summary>
    /// A fax recipient or address book entry, with the sending state shown in the sending window.
    /// </summary>
    public class Contact
    {
        /// <summary>
        /// A separate type from ContactStoreProvider.Contact, with fields spelled differently, such
        /// as FaxNumber there and Faxnumber here.
        /// </summary>
        public string ID { get; set; }
        public string Name { get; set; }
        public string Company { get; set; }
        public string Faxnumber { get; set; }
        public string Jobnumber { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// DateTime is a value type, so an unset completion or schedule time reads as
        /// DateTime.MinValue, not null.
        /// </summary>
        public DateTime Completedon { get; set; }
        public DateTime Scheduledon { get; set; }
    }

    public class AddressBook
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public AddressBookType AddressBookType { get; set; }
        /// <summary>
        /// A plain count set by whoever builds the object, unlike LocalContactStore.Records, which
        /// reads the file.
        /// </summary>
        public int Records { get; set; }
        public bool CanDelete { get; set; }
        public bool IsDefault { get; set; }
    }

    public class AddressBookFolder
    {
        public string DisplayItem { get; set; }
        public string FolderCategories { get; set; }
    }

    public class AddressBookDisplayType
    {
        public string Name { get; set; }
        public AddressBookType AddressBookType { get; set; }
    }

    /// <summary>
    /// Outcome of a data access call; Data carries the result when Success is true.
    /// </summary>
    public class Response
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Typed as object, so readers cast Data to the type the call produced.
        /// </summary>
        public object Data { get; set; }
    }

    public class GetAddressBooksResponse : Response
    {
        public int Code { get; set; }
        public List<AddressBook> AddressBooks { get; set; }

        /// <summary>
        /// Fills Code, Message, Success and the typed AddressBooks list; Data stays null.
        /// </summary>
        public GetAddressBooksResponse(int code, string message, bool success, List<AddressBook> addressBooks)
        {
            Code = code;
            Message = message;
            Success = success;
            AddressBooks = addressBooks;
        }
    }

    public class CoverPage
    {
        public int CoverPageId { get; set; }
        public string CoverPageName { get; set; }
        public string OwnerType { get; set; }
    }

    public class Transport
    {
        public string Name { get; set; }
        public string Description { get; set; }

        public Transport(string name, string description)
        {
            Name = name;
            Description = description;
        }
    }

    /// <summary>
    /// Sign-in and folder of an Outlook, Exchange or Office 365 address book; Email and Password
    /// are kept encrypted.
    /// </summary>
    public class OutlookExchangeCredential
    {
        public OutlookExchangeType Type { get; set; }
        public string AddressBookName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string FolderName { get; set; }
        public string FolderCategory { get; set; }
        public string MailboxName { get; set; }
        public bool IsDefaultAccount { get; set; }
        public bool IsEditable { get; set; }
    }

    public class P2FLoginException : Exception
    {
        /// <summary>
        /// Set only by the constructors, so the code stays fixed for the exception's lifetime.
        /// </summary>
        public int ErrorCode { get; private set; }

        public P2FLoginException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public P2FLoginException(int errorCode, string message, Exception innerException) : base(message, innerException)
        {
            ErrorCode = errorCode;
        }
    }

    public class TIFModel
    {
        public string TIFPath { get; set; }
        public double TIFRotationAngle { get; set; }
        /// <summary>
        /// Nullable, so having no destination can be told apart from index 0.
        /// </summary>
        public int? TIFDestinationIndex { get; set; }
    }

    public class OptionsModel
    {
        public string ReferenceId { get; set; }
        public bool DelaySendEnabled { get; set; }
        /// <summary>
        /// A plain DateTime with no offset, so whether it is local or UTC depends on what the
        /// setter supplied.
        /// </summary>
        public DateTime ScheduledDateTime { get; set; }
    }

    public class ContactDetails
    {
    }
}

namespace P2FModels.Implementation
{
    public class CoverSheetData
    {
    }
}
