/*
 * Declares the enums and the IMessage contract for a fax to one recipient: cover, sender,
 * recipient and job fields, the files to send, and a log kept while sending. FileType numbers
 * start at 1 for TiffG3 and count up, so Doc is 2, Pdf is 3 and RF2 is 15. Most fields are plain
 * strings, dates included.
 */
using System.Collections.ObjectModel;

namespace P2FDataAccess
{
    /// <summary>
    /// The severity that accompanies each AddHistory entry.
    /// </summary>
    public enum Level { Info, Warn, Error }

    public enum MessageType { WebServiceMessage, EmailClientMessage }

    public enum MessageStoreType { Folder, BioSite, GIS, FPAS, FTFCL, PSB, RightFax }

    public enum ResolutionType { Low, High }

    /// <summary>
    /// The values are explicitly 1 and 2, so default(JobScheduleStartType) is 0, which matches
    /// neither member.
    /// </summary>
    public enum JobScheduleStartType { Immediate = 1, Scheduled = 2 }

    /// <summary>
    /// Document types the fax service accepts; the value is sent as the file's FileTypeId.
    /// </summary>
    public enum FileType { TiffG3 = 1, Doc, Pdf, Rtf, Xls, Ppt, Vsd, Gif, Jpg, Html, Mhtml, Pcl, Txt, RF1, RF2 }

    /// <summary>
    /// A fax to one recipient, with its job details and the history of its sending.
    /// </summary>
    public interface IMessage
    {
        string CoverName { get; set; }
        string CoverSubject { get; set; }
        string CoverText { get; set; }
        string EmailNotificationAddress { get; set; }
        string FaxNumber { get; set; }
        /// <summary>
        /// FileList, History and JobIdList have only getters, so callers add to the given
        /// collections rather than assign new ones.
        /// </summary>
        Collection<string> FileList { get; }
        Collection<string> History { get; }
        /// <summary>
        /// Expiry and scheduled start are strings, so the interface fixes no date format.
        /// </summary>
        string JobExpiryDate { get; set; }
        Collection<string> JobIdList { get; }
        string JobScheduleStartDate { get; set; }
        JobScheduleStartType JobScheduleStartType { get; set; }
        /// <summary>
        /// Read-only; the interface offers no way to set it from outside.
        /// </summary>
        string LastError { get; }
        string RecipientAddress1 { get; set; }
        string RecipientAddress2 { get; set; }
        string RecipientCity { get; set; }
        string RecipientCompany { get; set; }
        string RecipientCountry { get; set; }
        string RecipientField1 { get; set; }
        string RecipientField2 { get; set; }
        string RecipientField3 { get; set; }
        string RecipientField4 { get; set; }
        string RecipientField5 { get; set; }
        string RecipientField6 { get; set; }
        string RecipientField7 { get; set; }
        string RecipientField8 { get; set; }
        string RecipientField9 { get; set; }
        string RecipientField10 { get; set; }
        string RecipientField11 { get; set; }
        string RecipientField12 { get; set; }
        string RecipientFirstName { get; set; }
        string RecipientLastName { get; set; }
        string RecipientName { get; set; }
        string RecipientSecureCSID { get; set; }
        string RecipientState { get; set; }
        string RecipientTitle { get; set; }
        string RecipientVoiceNumber { get; set; }
        string RecipientZipcode { get; set; }
        string ReferenceId { get; set; }
        ResolutionType Resolution { get; set; }
        string SenderCompany { get; set; }
        string SenderCSID { get; set; }
        string SenderFax { get; set; }
        string SenderName { get; set; }
        string SenderPhone { get; set; }
        string UserField1 { get; set; }
        string UserField2 { get; set; }
        string UserField3 { get; set; }
        string UserField4 { get; set; }
        string UserField5 { get; set; }
        string UserField6 { get; set; }
        string UserField7 { get; set; }
        string UserField8 { get; set; }
        string UserField9 { get; set; }
        string UserField10 { get; set; }
        string UserField11 { get; set; }
        string UserField12 { get; set; }

        void AddHistory(string message, Level level);

        /// <summary>
        /// Returns a bool; LastError and History are the other outcome fields the interface
        /// exposes.
        /// </summary>
        bool Send();
    }
}
