using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Web.Services.Protocols;

using BlueRibbonIP.C3FaxWS.C3FaxWSProxy;

using log4net;

using P2FDataAccess;

using P2FModels;

using static P2FDataAccess.Utility;

namespace P2FDataAccess
{
    /// <summary>
    /// Maintains all properties and methods needed to send a fax via the C3FaxWS web service.
    /// </summary>
    public class WebServiceMessage : IMessage, IDisposable
    {
        #region Variables
        /// <summary>The web service used to send the fax.</summary>
        private BlueRibbonIP.C3FaxWS.C3FaxWSProxy.ISendFaxEx faxWS;

        /// <summary>Contains the completed location.</summary>
        private string completedLocation;

        /// <summary>Holds the cover page name.</summary>
        private string coverName;

        /// <summary>Holds the cover page subject.</summary>
        private string coverSubject;

        /// <summary>Holds the cover page text.</summary>
        private string coverText;

        /// <summary>Contains the email notification address.</summary>
        private string emailNotificationAddress;

        /// <summary>Contains the file list.</summary>
        private Collection<string> fileList = new Collection<string>();

        /// <summary>Contains the failed location.</summary>
        private string failedLocation;

        /// <summary>Holds the fax number being faxed to, by default.</summary>
        private string faxNumber;

        /// <summary>Holds the header.</summary>
        private string header;

        /// <summary>List that acts as a log.</summary>
        private Collection<string> history = new Collection<string>();

        /// <summary>Contains the job status location.</summary>
        private string historyLocation;

        /// <summary>Contains the include delivered image.</summary>
        private bool includeDeliveredImage;

        /// <summary>Holds the job expiry date.</summary>
        private string jobExpiryDate;

        /// <summary>List used to hold the returned job ids.</summary>
        private Collection<string> jobIdList = new Collection<string>();

        /// <summary>Holds the job scheduled start date.</summary>
        private string jobScheduleStartDate;

        /// <summary>Holds the job schedule start type.</summary>
        private JobScheduleStartType jobScheduleStartType = JobScheduleStartType.Immediate;

        /// <summary>Contains the last error.</summary>
        private string lastError;

        /// <summary>Holds the value of the message store type.</summary>
        private MessageStoreType messageStoreType;

        /// <summary>Holds the value of the message type.</summary>
        private MessageType messageType;

        /// <summary>Contains the job status location.</summary>
        private string monitorLocation;

        /// <summary>Holds the recipient address 1.</summary>
        private string recipientAddress1;

        /// <summary>Holds the recipient address 2.</summary>
        private string recipientAddress2;

        /// <summary>Holds the recipient city.</summary>
        private string recipientCity;

        /// <summary>Holds the recipient company.</summary>
        private string recipientCompany;

        /// <summary>Holds the recipient country.</summary>
        private string recipientCountry;

        /// <summary>Holds the recipient field 1.</summary>
        private string recipientField1;

        /// <summary>Holds the recipient field 10.</summary>
        private string recipientField10;

        /// <summary>Holds the recipient field 11.</summary>
        private string recipientField11;

        /// <summary>Holds the recipient field 12.</summary>
        private string recipientField12;

        /// <summary>Holds the recipient field 2.</summary>
        private string recipientField2;

        /// <summary>Holds the recipient field 3.</summary>
        private string recipientField3;

        /// <summary>Holds the recipient field 4.</summary>
        private string recipientField4;

        /// <summary>Holds the recipient field 5.</summary>
        private string recipientField5;

        /// <summary>Holds the recipient field 6.</summary>
        private string recipientField6;

        /// <summary>Holds the recipient field 7.</summary>
        private string recipientField7;

        /// <summary>Holds the recipient field 8.</summary>
        private string recipientField8;

        /// <summary>Holds the recipient field 9.</summary>
        private string recipientField9;

        /// <summary>Holds the recipient first name.</summary>
        private string recipientFirstName;

        /// <summary>Holds the recipient last name.</summary>
        private string recipientLastName;

        /// <summary>Holds the recipient name.</summary>
        private string recipientName;

        /// <summary>Holds the recipient secure CSID.</summary>
        private string recipientSecureCSID;

        /// <summary>Holds the recipient state.</summary>
        private string recipientState;

        /// <summary>Holds the recipient title.</summary>
        private string recipientTitle;

        /// <summary>Holds the recipient voice number.</summary>
        private string recipientVoiceNumber;

        /// <summary>Holds the reference id.</summary>
        private string referenceId;

        /// <summary>Holds the recipient zipcode.</summary>
        private string recipientZipcode;

        /// <summary>Holds the resolution.</summary>
        private ResolutionType resolution = ResolutionType.High;

        /// <summary>Holds the sender company.</summary>
        private string senderCompany;

        /// <summary>Holds the sender CSID.</summary>
        private string senderCSID;

        /// <summary>Holds the sender fax number.</summary>
        private string senderFax;

        /// <summary>Holds the sender name.</summary>
        private string senderName;

        /// <summary>Holds the sender phone.</summary>
        private string senderPhone;

        /// <summary>Holds the service address.</summary>
        private string serviceLocation;

        /// <summary>Holds the service username.</summary>
        private string serviceUsername;

        /// <summary>Holds the service password.</summary>
        private string servicePassword;

        /// <summary>Holds the access token.</summary>
        private string accessToken;

        /// <summary>Contains the sucess.</summary>
        private bool? sucess;

        /// <summary>Holds the value of the test mode enabled property.</summary>
        private bool testModeEnabled;

        /// <summary>Holds the value of the submission error code.</summary>
        private int submissionErrorCode;

        /// <summary>Holds the value of the submission error message.</summary>
        private string submissionErrorString;

        /// <summary>Holds user field 1.</summary>
        private string userField1;

        /// <summary>Holds user field 10.</summary>
        private string userField10;

        /// <summary>Holds user field 11.</summary>
        private string userField11;

        /// <summary>Holds user field 12.</summary>
        private string userField12;

        /// <summary>Holds user field 2.</summary>
        private string userField2;

        /// <summary>Holds user field 3.</summary>
        private string userField3;

        /// <summary>Holds user field 4.</summary>
        private string userField4;

        /// <summary>Holds user field 5.</summary>
        private string userField5;

        /// <summary>Holds user field 6.</summary>
        private string userField6;

        /// <summary>Holds user field 7.</summary>
        private string userField7;

        /// <summary>Holds user field 8.</summary>
        private string userField8;

        /// <summary>Holds user field 9.</summary>
        private string userField9;

        /// <summary>Holds the error message is popup value</summary>
        public bool IsPopup { get; set; }

        #endregion Variables

        #region log4net Variables
        /// <summary>A static log4net element.</summary>
        private static ILog log = LogManager.GetLogger("WebServiceMessage");
        private static object ConnectionLocker = new object();
        /// <summary>
        /// The concurrency level matches twice the processor count, and 13 is the starting
        /// capacity. These tables are shared by every instance in the process.
        /// </summary>
        private static ConcurrentDictionary<String, int> ConnectionIndexes = new ConcurrentDictionary<String, int>(Environment.ProcessorCount * 2, 13);
        public static object ConnectionStatusLocker = new object();
        public static ConcurrentDictionary<String, int> ConnectionFailures = new ConcurrentDictionary<String, int>(Environment.ProcessorCount * 2, 13);
        public static ConcurrentDictionary<String, DateTime> ConnectionUsable = new ConcurrentDictionary<String, DateTime>(Environment.ProcessorCount * 2, 13);
        #endregion log4net Variables

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the Message class.
        /// </summary>
        public WebServiceMessage()
        {
            // This constructor records the creation in the history, while the injecting
            // constructor does not.
            faxWS = new BlueRibbonIP.C3FaxWS.C3FaxWSProxy.FaxWS();

            AddHistory("WebServiceMessage created", P2FDataAccess.Level.Info);
        }

        /// <summary>
        /// Initializes a new instance of the Message class.
        /// </summary>
        /// <param name="faxWS">Web Service Used to replace the interface created.</param>
        public WebServiceMessage(BlueRibbonIP.C3FaxWS.C3FaxWSProxy.ISendFaxEx faxWS)
        {
            this.faxWS = faxWS;
        }

        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or Sets completed location path.
        /// </summary>
        public string CompletedLocation
        {
            get { return completedLocation; }
            set { completedLocation = value; }
        }

        /// <summary>
        /// Gets or Sets cover name.
        /// </summary>
        public string CoverName
        {
            get { return coverName; }
            set { coverName = value; }
        }

        /// <summary>
        /// Gets or Sets cover page subject.
        /// </summary>
        public string CoverSubject
        {
            get { return coverSubject; }
            set { coverSubject = value; }
        }

        /// <summary>
        /// Gets or Sets cover page text.
        /// </summary>
        public string CoverText
        {
            get { return coverText; }
            set { coverText = value; }
        }

        /// <summary>
        /// Gets or Sets email notification address.
        /// </summary>
        public string EmailNotificationAddress
        {
            get { return emailNotificationAddress; }
            set { emailNotificationAddress = value; }
        }

        /// <summary>
        /// Gets or Sets the failed location.
        /// </summary>
        public string FailedLocation
        {
            get { return failedLocation; }
            set { failedLocation = value; }
        }

        /// <summary>
        /// Gets or Sets the fax number.
        /// </summary>
        /// <value>The fax number.</value>
        public string FaxNumber
        {
            get { return faxNumber; }
            set { faxNumber = value; }
        }

        /// <summary>
        /// Gets or Sets public header.
        /// </summary>
        public string Header
        {
            get { return header; }
            set { header = value; }
        }

        /// <summary>
        /// Gets file list.
        /// </summary>
        public Collection<string> FileList
        {
            get { return fileList; }
        }

        /// <summary>
        /// Gets list that acts as such.
        /// </summary>
        public Collection<string> History
        {
            get { return history; }
        }

        /// <summary>
        /// Gets or sets job status location path.
        /// </summary>
        public string HistoryLocation
        {
            get { return historyLocation; }
            set { historyLocation = value; }
        }

        /// <summary>
        /// Gets or Sets the property defining whether the message should includ the delivered image in the notification.
        /// </summary>
        public bool IncludeDeliveredImage
        {
            get { return includeDeliveredImage; }
            set { includeDeliveredImage = value; }
        }

        /// <summary>
        /// Gets or Sets job expiry date.
        /// </summary>
        public string JobExpiryDate
        {
            get { return jobExpiryDate; }
            set { jobExpiryDate = value; }
        }

        /// <summary>
        /// Gets job id list.
        /// </summary>
        public Collection<string> JobIdList
        {
            get { return jobIdList; }
        }

        /// <summary>
        /// Gets or Sets the job scheduled start date.
        /// This is only used when jobScheduleStartType is Scheduled.
        /// </summary>
        public string JobScheduleStartDate
        {
            get { return jobScheduleStartDate; }
            set { jobScheduleStartDate = value; }
        }

        /// <summary>
        /// Gets or Sets the job schedule start type.
        /// </summary>
        public JobScheduleStartType JobScheduleStartType
        {
            get { return jobScheduleStartType; }
            set { jobScheduleStartType = value; }
        }

        /// <summary>
        /// Gets the last error that occurred while sending.
        /// </summary>
        public string LastError
        {
            get { return lastError; }
        }

        /// <summary>
        /// Gets or Sets the message store type.
        /// </summary>
        public MessageStoreType MessageStoreType
        {
            get { return messageStoreType; }
            set { messageStoreType = value; }
        }

        /// <summary>
        /// Gets or Sets the message type associated with this message.
        /// </summary>
        public MessageType MessageType
        {
            get { return messageType; }
            set { messageType = value; }
        }

        /// <summary>
        /// Gets or sets job status location path.
        /// </summary>
        public string MonitorLocation
        {
            get { return monitorLocation; }
            set { monitorLocation = value; }
        }

        /// <summary>
        /// Gets or Sets recipient address 1.
        /// </summary>
        public string RecipientAddress1
        {
            get { return recipientAddress1; }
            set { recipientAddress1 = value; }
        }

        /// <summary>
        /// Gets or Sets recipient address 2.
        /// </summary>
        public string RecipientAddress2
        {
            get { return recipientAddress2; }
            set { recipientAddress2 = value; }
        }

        /// <summary>
        /// Gets or Sets recipient city.
        /// </summary>
        public string RecipientCity
        {
            get { return recipientCity; }
            set { recipientCity = value; }
        }

        /// <summary>
        /// Gets or Sets recipient company.
        /// </summary>
        public string RecipientCompany
        {
            get { return recipientCompany; }
            set { recipientCompany = value; }
        }

        /// <summary>
        /// Gets or Sets recipient country.
        /// </summary>
        public string RecipientCountry
        {
            get { return recipientCountry; }
            set { recipientCountry = value; }
        }

        /// <summary>
        /// Gets or Sets recipient field 1.
        /// </summary>
        public string RecipientField1
        {
            get { return recipientField1; }
            set { recipientField1 = value; }
        }

        /// <summary>
        /// Gets or Sets recipient field 10.
        /// </summary>
        public string RecipientField10
        {
            get { return recipientField10; }
            set { recipientField10 = value; }
        }

        /// <summary>
        /// Gets or Sets recipient field 11.
        /// </summary>
        public string RecipientField11
        {
            get { return recipientField11; }
            set { recipientField11 = value; }
        }

        /// <summary>
        /// Gets or Sets recipient field 12.
        /// </summary>
        public string RecipientField12
        {
            get { return recipientField12; }
            set { recipientField12 = value; }
        }

        /// <summary>
        /// Gets or Sets recipient field 2.
        /// </summary>
        public string RecipientField2
        {
            get { return recipientField2; }
            set { recipientField2 = value; }
        }

        /// <summary>
        /// Gets or Sets recipient field 3.
        /// </summary>
        public string RecipientField3
        {
            get { return recipientField3; }
            set { recipientField3 = value; }
        }

        /// <summary>
        /// Gets or Sets recipient field 4.
        /// </summary>
        public string RecipientField4
        {
            get { return recipientField4; }
            set { recipientField4 = value; }
        }

        /// <summary>
        /// Gets or Sets recipient field 5.
        /// </summary>
        public string RecipientField5
        {
            get { return recipientField5; }
            set { recipientField5 = value; }
        }

        /// <summary>
        /// Gets or Sets recipient field 6.
        /// </summary>
        public string RecipientField6
        {
            get { return recipientField6; }
            set { recipientField6 = value; }
        }

        /// <summary>
        /// Gets or Sets recipient field 7.
        /// </summary>
        public string RecipientField7
        {
            get { return recipientField7; }
            set { recipientField7 = value; }
        }

        /// <summary>
        /// Gets or Sets recipient field 8.
        /// </summary>
        public string RecipientField8
        {
            get { return recipientField8; }
            set { recipientField8 = value; }
        }

        /// <summary>
        /// Gets or Sets recipient field 9.
        /// </summary>
        public string RecipientField9
        {
            get { return recipientField9; }
            set { recipientField9 = value; }
        }

        /// <summary>
        /// Gets or Sets recipient first name.
        /// </summary>
        public string RecipientFirstName
        {
            get { return recipientFirstName; }
            set { recipientFirstName = value; }
        }

        /// <summary>
        /// Gets or Sets recipient last name.
        /// </summary>
        public string RecipientLastName
        {
            get { return recipientLastName; }
            set { recipientLastName = value; }
        }

        /// <summary>
        /// Gets or Sets recipient name.
        /// </summary>
        public string RecipientName
        {
            get { return recipientName; }
            set { recipientName = value; }
        }

        /// <summary>
        /// Gets or Sets the recipient secure CSID.
        /// </summary>
        public string RecipientSecureCSID
        {
            get { return recipientSecureCSID; }
            set { recipientSecureCSID = value; }
        }

        /// <summary>
        /// Gets or Sets recipient state.
        /// </summary>
        public string RecipientState
        {
            get { return recipientState; }
            set { recipientState = value; }
        }

        /// <summary>
        /// Gets or Sets the recipient title.
        /// </summary>
        public string RecipientTitle
        {
            get { return recipientTitle; }
            set { recipientTitle = value; }
        }

        /// <summary>
        /// Gets or Sets recipient voice number.
        /// </summary>
        public string RecipientVoiceNumber
        {
            get { return recipientVoiceNumber; }
            set { recipientVoiceNumber = value; }
        }

        /// <summary>
        /// Gets or Sets recipient zipcode.
        /// </summary>
        public string RecipientZipcode
        {
            get { return recipientZipcode; }
            set { recipientZipcode = value; }
        }

        /// <summary>
        /// Gets or Sets the reference id.
        /// </summary>
        public string ReferenceId
        {
            get { return referenceId; }
            set { referenceId = value; }
        }

        /// <summary>
        /// Gets or Sets the resolution.
        /// </summary>
        public ResolutionType Resolution
        {
            get { return resolution; }
            set { resolution = value; }
        }

        /// <summary>
        /// Gets or Sets the sender company.
        /// </summary>
        public string SenderCompany
        {
            get { return senderCompany; }
            set { senderCompany = value; }
        }

        /// <summary>
        /// Gets or Sets the sender CSID.
        /// </summary>
        public string SenderCSID
        {
            get { return senderCSID; }
            set { senderCSID = value; }
        }

        /// <summary>
        /// Gets or Sets the sender fax.
        /// </summary>
        public string SenderFax
        {
            get { return senderFax; }
            set { senderFax = value; }
        }

        /// <summary>
        /// Gets or Sets the sender name.
        /// </summary>
        public string SenderName
        {
            get { return senderName; }
            set { senderName = value; }
        }

        /// <summary>
        /// Gets or Sets the sender phone.
        /// </summary>
        public string SenderPhone
        {
            get { return senderPhone; }
            set { senderPhone = value; }
        }

        /// <summary>
        /// Gets or Sets the web service location.
        /// </summary>
        public string ServiceLocation
        {
            get { return serviceLocation; }
            set { serviceLocation = value; }
        }

        /// <summary>
        /// Gets or Sets the web service password.
        /// </summary>
        public string ServicePassword
        {
            get { return servicePassword; }
            set { servicePassword = value; }
        }

        /// <summary>
        /// Gets or Sets the web service username.
        /// </summary>
        public string ServiceUserName
        {
            get { return serviceUsername; }
            set { serviceUsername = value; }
        }

        /// <summary>
        /// Gets or sets the AccessToken.
        /// </summary>
        public string AccessToken
        {
            get { return accessToken; }
            set { accessToken = value; }
        }

        /// <summary>
        /// Gets or Sets the submission error code.
        /// </summary>
        public int SubmissionErrorCode
        {
            get { return submissionErrorCode; }
            set { submissionErrorCode = value; }
        }

        /// <summary>
        /// Gets or Sets the submission error message.
        /// </summary>
        public string SubmissionErrorString
        {
            get { return submissionErrorString; }
            set { submissionErrorString = value; }
        }

        /// <summary>
        /// Gets or Sets the success.
        /// </summary>
        public bool? Success
        {
            get { return sucess; }
            set { sucess = value; }
        }

        /// <summary>
        /// Gets or Sets whether or not test mode is enabled.
        /// </summary>
        public bool TestModeEnabled
        {
            get { return testModeEnabled; }
            set { testModeEnabled = value; }
        }

        /// <summary>
        /// Gets or Sets user field 1.
        /// </summary>
        public string UserField1
        {
            get { return userField1; }
            set { userField1 = value; }
        }

        /// <summary>
        /// Gets or Sets user field 10.
        /// </summary>
        public string UserField10
        {
            get { return userField10; }
            set { userField10 = value; }
        }

        /// <summary>
        /// Gets or Sets user field 11.
        /// </summary>
        public string UserField11
        {
            get { return userField11; }
            set { userField11 = value; }
        }

        /// <summary>
        /// Gets or Sets user field 12.
        /// </summary>
        public string UserField12
        {
            get { return userField12; }
            set { userField12 = value; }
        }

        /// <summary>
        /// Gets or Sets user field 2.
        /// </summary>
        public string UserField2
        {
            get { return userField2; }
            set { userField2 = value; }
        }

        /// <summary>
        /// Gets or Sets user field 3.
        /// </summary>
        public string UserField3
        {
            get { return userField3; }
            set { userField3 = value; }
        }

        /// <summary>
        /// Gets or Sets user field 4.
        /// </summary>
        public string UserField4
        {
            get { return userField4; }
            set { userField4 = value; }
        }

        /// <summary>
        /// Gets or Sets user field 5.
        /// </summary>
        public string UserField5
        {
            get { return userField5; }
            set { userField5 = value; }
        }

        /// <summary>
        /// Gets or Sets user field 6.
        /// </summary>
        public string UserField6
        {
            get { return userField6; }
            set { userField6 = value; }
        }

        /// <summary>
        /// Gets or Sets user field 7.
        /// </summary>
        public string UserField7
        {
            get { return userField7; }
            set { userField7 = value; }
        }

        /// <summary>
        /// Gets or Sets user field 8.
        /// </summary>
        public string UserField8
        {
            get { return userField8; }
            set { userField8 = value; }
        }

        /// <summary>
        /// Gets or Sets user field 9.
        /// </summary>
        public string UserField9
        {
            get { return userField9; }
            set { userField9 = value; }
        }
        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Adds a string to the history list with a given format, various arguments, and a level.
        /// </summary>
        /// <param name="message">The string format.</param>
        /// <param name="arg0">Arguement to insert into message.</param>
        /// <param name="arg1">Argument to insert into message.</param>
        /// <param name="level">The level of the message.</param>
        public void AddHistory(string message, object arg0, object arg1, P2FDataAccess.Level level)
        {
            AddHistory(string.Format(message, arg0, arg1), level);
        }

        /// <summary>
        /// Adds a string to the history list with a given format, various arguments, and a level.
        /// </summary>
        /// <param name="message">The string format.</param>
        /// <param name="arg0">Arguement to insert into message.</param>
        /// <param name="arg1">Argument to insert into message.</param>
        /// <param name="arg2">Argument to insert into message.</param>
        /// <param name="level">The level of the message.</param>
        public void AddHistory(string message, object arg0, object arg1, object arg2, P2FDataAccess.Level level)
        {
            AddHistory(string.Format(message, arg0, arg1, arg2), level);
        }

        /// <summary>
        /// Adds a string to the history list with a given format, argument, and a level.
        /// </summary>
        /// <param name="message">The string format.</param>
        /// <param name="arg0">Arguement to insert into message.</param>
        /// <param name="level">The level of the message.</param>
        public void AddHistory(string message, object arg0, P2FDataAccess.Level level)
        {
            AddHistory(string.Format(message, arg0), level);
        }

        /// <summary>
        /// Adds a string to the history list with a given level.
        /// </summary>
        /// <param name="message">The value to add to the history.</param>
        /// <param name="level">The level of the message.</param>
        public void AddHistory(string message, P2FDataAccess.Level level)
        {
            // A level other than Info, Warn or Error adds an empty entry to the history and writes
            // nothing to the log.
            string logMessage = string.Empty;

            if (history == null)
            {
                history = new Collection<string>();
            }

            if (level == P2FDataAccess.Level.Info)
            {
                // The 12-hour "hh" format has no AM/PM marker, so morning and afternoon entries
                // look the same.
                logMessage = DateTime.Now.ToString("hh:mm:ss.ffff", CultureInfo.InvariantCulture) + "\t" + message;
                log.Info(message);
            }
            else if (level == P2FDataAccess.Level.Warn)
            {
                logMessage = DateTime.Now.ToString("hh:mm:ss.ffff", CultureInfo.InvariantCulture) + "\tWarning: " + message;
                log.Warn(message);
            }
            else if (level == P2FDataAccess.Level.Error)
            {
                logMessage = DateTime.Now.ToString("hh:mm:ss.ffff", CultureInfo.InvariantCulture) + "\tError: " + message;
                // Only Error entries update LastError, and each one replaces the previous value.
                lastError = message;
                log.Error(message);
            }

            history.Add(logMessage);
        }

        /// <summary>
        /// Sends the message via the web service.
        /// </summary>
        /// <returns>A boolean indicating if the message was sent successfully.</returns>
        public bool Send()
        {
            // Success is reset first, so a failed validation or early return leaves false rather
            // than the result of an earlier send.
            Success = false;

            try
            {
                log.Debug("Entering " + nameof(Send));
                AddHistory("Preparing message to be sent", P2FDataAccess.Level.Info);

                BlueRibbonIP.C3FaxWS.C3FaxWSProxy.FaxJobRecipient[] faxJobRecipients = null;
                BlueRibbonIP.C3FaxWS.C3FaxWSProxy.FaxJobRecipient faxJobRecipient = null;
                BlueRibbonIP.C3FaxWS.C3FaxWSProxy.FaxJob faxJob = null;
                BlueRibbonIP.C3FaxWS.C3FaxWSProxy.FaxJobId[] faxJobIds = null;
                BlueRibbonIP.C3FaxWS.C3FaxWSProxy.FaxJobFile[] faxJobFiles = null;
                long timeToFreePort = 0;
                BlueRibbonIP.C3FaxWS.C3FaxWSProxy.WSError wsError = null;
                BlueRibbonIP.C3FaxWS.C3FaxWSProxy.FaxJobFile faxJobFile = null;
                FileType fileType;
                byte[] faxFileData;
                int fileIndex = 0;

                // An invalid message leaves the error code at -1; the reasons are recorded in the
                // history.
                if (!Valid())
                {
                    SubmissionErrorCode = -1;
                    SubmissionErrorString = "Submission message is not valid";
                    return false;
                }

                // Headers are cleared first, so a second call on the same instance does not send
                // the previous headers twice.
                faxWS.CustomHeaders.Clear();

                // The timeout is in milliseconds: 300000 gives five minutes for the upload.
                faxWS.Timeout = 300000;

                faxWS.Url = serviceLocation;
                faxWS.AddCustomHeader("X-UserRegId", Header);
                faxWS.AddCustomHeader("Authorization", "Bearer " + accessToken);

                // The configured location is kept here because faxWS.Url is later overwritten with
                // the single address picked for each attempt.
                var url = faxWS.Url;

                log.Info($"IsAccessTokenAvailable={!String.IsNullOrEmpty(accessToken)}");

                #region Create objects for sending

                faxJob = new BlueRibbonIP.C3FaxWS.C3FaxWSProxy.FaxJob();
                faxJobRecipients = new BlueRibbonIP.C3FaxWS.C3FaxWSProxy.FaxJobRecipient[1];
                faxJobRecipient = new BlueRibbonIP.C3FaxWS.C3FaxWSProxy.FaxJobRecipient();
                // The file array has one slot per listed file. With a cover name and no files, it
                // is empty.
                faxJobFiles = new BlueRibbonIP.C3FaxWS.C3FaxWSProxy.FaxJobFile[fileList.Count];

                #endregion Create objects for sending

                #region Set Job And Recipient Properties

                faxJob.CoverName = coverName;
                faxJob.CoverSubject = coverSubject;
                faxJob.CoverText = coverText;
                faxJob.JobExpiryDate = JobExpiryDate;
                faxJob.JobScheduleStartDate = JobScheduleStartDate;
                faxJob.JobScheduleStartType = (int)JobScheduleStartType;
                faxJob.ReferenceId = referenceId;
                faxJob.Resolution = resolution.ToString();
                faxJob.SenderCompany = senderCompany;
                faxJob.SenderCSID = senderCSID;
                faxJob.SenderFax = senderFax;
                faxJob.SenderName = senderName;
                faxJob.SenderPhone = senderPhone;
                faxJob.SoftwareClient = ConfigSettings.SoftwareClientVersion;
                faxJob.UserField1 = userField1;
                faxJob.UserField2 = userField2;
                faxJob.UserField3 = userField3;
                faxJob.UserField4 = userField4;
                faxJob.UserField5 = userField5;
                faxJob.UserField6 = userField6;
                faxJob.UserField7 = userField7;
                faxJob.UserField8 = userField8;
                faxJob.UserField9 = userField9;
                faxJob.UserField10 = userField10;
                faxJob.UserField11 = userField11;
                faxJob.UserField12 = userField12;
                faxJobRecipient.RecipCompany = recipientCompany;
                faxJobRecipient.RecipFaxNumber = faxNumber;
                faxJobRecipient.RecipName = recipientName;
                faxJobRecipient.RecipFirstName = recipientFirstName;
                faxJobRecipient.RecipLastName = recipientLastName;
                faxJobRecipient.RecipTitle = recipientTitle;
                faxJobRecipient.RecipVoiceNumber = recipientVoiceNumber;
                faxJobRecipient.RecipAddress1 = recipientAddress1;
                faxJobRecipient.RecipAddress2 = recipientAddress2;
                faxJobRecipient.RecipCity = recipientCity;
                faxJobRecipient.RecipState = recipientState;
                faxJobRecipient.RecipZipcode = recipientZipcode;
                faxJobRecipient.RecipCountry = recipientCountry;
                faxJobRecipient.RecipField1 = recipientField1;
                faxJobRecipient.RecipField2 = recipientField2;
                faxJobRecipient.RecipField3 = recipientField3;
                faxJobRecipient.RecipField4 = recipientField4;
                faxJobRecipient.RecipField5 = recipientField5;
                faxJobRecipient.RecipField6 = recipientField6;
                faxJobRecipient.RecipField7 = recipientField7;
                faxJobRecipient.RecipField8 = recipientField8;
                faxJobRecipient.RecipField9 = recipientField9;
                faxJobRecipient.RecipField10 = recipientField10;
                faxJobRecipient.RecipField11 = recipientField11;
                faxJobRecipient.RecipField12 = recipientField12;

                // Notification is sent only when an email address is given. The delivered-image
                // flag has no effect without one.
                if (!string.IsNullOrEmpty(emailNotificationAddress))
                {
                    faxJob.NotifyType = 1;
                    faxJob.NotifyDestination = emailNotificationAddress;
                    if (IncludeDeliveredImage)
                    {
                        faxJob.NotifyIncludeDeliveredImage = 3;
                    }
                }

                AddJobInformationToHistory(this);

                if (faxJob.NotifyType == 1)
                {
                    AddHistory("IncludeDeliveredImageWithNotification: {0}", IncludeDeliveredImage, P2FDataAccess.Level.Info);
                }

                faxJobRecipients.SetValue(faxJobRecipient, 0);

                #endregion Set Job And Recipient Properties

                #region Get File Information

                AddHistory("FaxFile count: {0}", fileList.Count, P2FDataAccess.Level.Info);

                foreach (string file in fileList)
                {
                    AddHistory("Processing file: {0}", file, P2FDataAccess.Level.Info);

                    // One missing file stops the whole send before anything is uploaded. The outer
                    // handler does not catch this, so it reaches the caller.
                    if (!File.Exists(file))
                    {
                        throw new FileNotFoundException("Fax File: " + file + "  was not found");
                    }

                    faxJobFile = new BlueRibbonIP.C3FaxWS.C3FaxWSProxy.FaxJobFile();
                    try
                    {
                        // Substring(1) removes the leading dot. A file with no extension gives an
                        // empty extension, and Substring(1) then throws
                        // ArgumentOutOfRangeException. The catch below handles it, since that type
                        // derives from ArgumentException.
                        AddHistory("Getting file type for extension: {0}", Path.GetExtension(file).Substring(1), P2FDataAccess.Level.Info);
                        fileType = Utility.ExtensionToFileType(Path.GetExtension(file).Substring(1));
                    }
                    catch (ArgumentException ex)
                    {
                        AddHistory("Error getting file type: {0}", ex.Message, P2FDataAccess.Level.Error);
                        SubmissionErrorCode = -1;
                        SubmissionErrorString = string.Format("Error getting file type: {0}", ex.Message);
                        return false;
                    }

                    AddHistory("FileType returned: {0}", fileType, P2FDataAccess.Level.Info);

                    faxJobFile.FileTypeId = (int)fileType;

                    AddHistory("Setting FileTypeId to: {0}", faxJobFile.FileTypeId, P2FDataAccess.Level.Info);

                    try
                    {
                        AddHistory("Getting file data", P2FDataAccess.Level.Info);
                        faxFileData = Utility.GetBytesFromFile(file);
                    }
                    catch (ArgumentException ex)
                    {
                        AddHistory("Error getting data from file: {0}", ex.Message, P2FDataAccess.Level.Error);
                        log.Error("Error reading file: " + file, ex);
                        SubmissionErrorCode = -1;
                        SubmissionErrorString = string.Format("Error getting data from file: {0}", ex.Message);
                        return false;
                    }

                    AddHistory("File data returned", P2FDataAccess.Level.Info);
                    AddHistory("File Size: {0}", faxFileData.Length, P2FDataAccess.Level.Info);

                    faxJobFile.FileData = faxFileData;
                    // File indexes sent to the service start at 1, while the array slots start at
                    // 0.
                    faxJobFile.FileIndex = fileIndex + 1;

                    AddHistory("Adding file to FaxJobFiles list", P2FDataAccess.Level.Info);
                    faxJobFiles.SetValue(faxJobFile, fileIndex);
                    fileIndex++;
                }
                #endregion Get File Information

                try
                {
                    // Test mode builds the files but makes no network call. It returns one fixed
                    // job id and a zero error code, and it skips the address rotation.
                    if (TestModeEnabled)
                    {
                        AddHistory("Sending fax", P2FDataAccess.Level.Info);
                        AddHistory("Application in testing mode. Mocking Send", P2FDataAccess.Level.Info);
                        Success = true;

                        faxJobIds = new BlueRibbonIP.C3FaxWS.C3FaxWSProxy.FaxJobId[1];
                        BlueRibbonIP.C3FaxWS.C3FaxWSProxy.FaxJobId faxJobId = new BlueRibbonIP.C3FaxWS.C3FaxWSProxy.FaxJobId();
                        faxJobId.JobId = "123-MockJobId";
                        faxJobIds.SetValue(faxJobId, 0);

                        wsError = new BlueRibbonIP.C3FaxWS.C3FaxWSProxy.WSError();
                        wsError.ErrorCode = 0;
                        wsError.ErrorString = "Success";
                    }
                    else
                    {
                        // When MaxAttemptsOnRetryableError is zero or less, the loop never runs.
                        // Success then stays false and wsError stays null.
                        for (int iAttempt = 0; iAttempt < ConfigSettings.MaxAttemptsOnRetryableError; iAttempt++)
                        {
                            try
                            {
                                if (iAttempt == 0)
                                {
                                    AddHistory("Sending fax", P2FDataAccess.Level.Info);
                                }
                                else
                                {
                                    AddHistory("Waiting " + ConfigSettings.SecondsToSleepBetweenRetries + " seconds before next attempt", P2FDataAccess.Level.Warn);
                                    // The wait happens before every attempt except the first, so
                                    // there is no delay after the final failure.
                                    Thread.Sleep(ConfigSettings.SecondsToSleepBetweenRetries * 1000);
                                    AddHistory("Attempting to send fax again. Re-Attempt Number {0}", iAttempt, P2FDataAccess.Level.Warn);
                                }

                                // A pipe in the service location means several addresses; one is
                                // picked in rotation per attempt. A location without a pipe is
                                // used as is on every attempt.
                                if (url.Contains("|"))
                                {
                                    var urlParts = url.Split('|');
                                    string initialConnection = null;
                                    string connectionToUse = null;

                                    // Tries each address at most once. The loop ends early only
                                    // through the break below, since the increment step resets the
                                    // candidate to null after each pass. When every address is
                                    // cooling down, the candidate is null after the loop.
                                    for (int retry = 0; connectionToUse == null && retry < urlParts.GetLength(0); retry++, connectionToUse = null)
                                    {
                                        int indexOfStringToUse = 0;

                                        // The read and the advance of the shared index must happen
                                        // together under the lock; otherwise two threads could
                                        // take the same index and skip the next one.
                                        lock (ConnectionLocker)
                                        {
                                            // The rotation index is keyed by the whole pipe-joined
                                            // location, so every instance sending to the same
                                            // location shares one round-robin position across
                                            // threads.
                                            indexOfStringToUse = ConnectionIndexes.GetOrAdd(url, 0);

                                            int iNextIndex = indexOfStringToUse + 1;

                                            // Wraps to the first address. With three addresses,
                                            // indexes go 0, 1, 2, 0, and so on.
                                            if (iNextIndex >= urlParts.GetLength(0))
                                                iNextIndex = 0;

                                            ConnectionIndexes.AddOrUpdate(
                                                url,
                                                iNextIndex,
                                                (key, oldvalue) => iNextIndex);
                                        }

                                        connectionToUse = urlParts[indexOfStringToUse];

                                        if (retry == 0)
                                        {
                                            initialConnection = connectionToUse;
                                        }

                                        // An address seen for the first time is stored as usable
                                        // from ten seconds ago, so it counts as out of cooldown at
                                        // once. An address stays skipped while its stored time is
                                        // still in the future.
                                        if (ConnectionUsable.GetOrAdd(connectionToUse, DateTime.Now.Subtract(TimeSpan.FromSeconds(10))) < DateTime.Now)
                                        {
                                            //We found one that is not in a cooldown period. We're going to use it.
                                            break;
                                        }
                                    }

                                    // This is reached only when every address is cooling down. The
                                    // first address chosen in this pass is then used anyway, so a
                                    // send is always tried.
                                    if (connectionToUse == null)
                                    {
                                        //If we haven't found something to use that isn't in a cooldown state, just use the first one that is
                                        //in a cooldown state.
                                        faxWS.Url = initialConnection;
                                    }
                                    else
                                    {
                                        //Otherwise, use the one we found.
                                        faxWS.Url = connectionToUse;
                                    }
                                }

                                Success = faxWS.SendFaxEx(serviceUsername, servicePassword, faxJobRecipients, faxJobFiles, faxJob, out faxJobIds, out timeToFreePort, out wsError);
                                // Leaves the retry loop after one reply, whether the service
                                // accepted the fax or not.
                                break;
                            }
                            catch (SoapException ex)
                            {
                                AddHistory("SoapException occurred while sending fax: {0}", ex.Message, P2FDataAccess.Level.Error);
                                log.Error("SoapException while sending fax", ex);
                                SubmissionErrorCode = -1;
                                SubmissionErrorString = string.Format("SoapException while sending fax: {0}", ex.Message);
                                return false;
                            }
                            catch (WebException ex)
                            {
                                AddHistory("WebException occurred while sending fax: {0}", ex.Message, P2FDataAccess.Level.Error);

                                // On the last allowed attempt, a WebException fails the send
                                // whatever its cause, and no failure is counted against the
                                // address.
                                if (iAttempt == ConfigSettings.MaxAttemptsOnRetryableError-1)
                                {
                                    AddHistory("All attempts to send fax failed. No additional retries will be performed.", P2FDataAccess.Level.Error);
                                    SubmissionErrorCode = -1;
                                    SubmissionErrorString = "All attempts to send fax failed. No additional retries will be performed.";
                                    return false;
                                }

                                if (ex.Message.Contains("The remote name could not be resolved"))
                                {
                                    AddHistory("The Remote Name could not be resolved: Will attempt to send fax again", P2FDataAccess.Level.Info);

                                    if (url.Contains("|"))
                                    {
                                        lock (ConnectionStatusLocker)
                                        {
                                            // Failures are counted per single address, not per
                                            // pipe-joined location. The address is read from
                                            // faxWS.Url, which holds the address picked for this
                                            // attempt.
                                            var iFailures = ConnectionFailures.GetOrAdd(faxWS.Url, 0) + 1;
                                            ConnectionFailures.AddOrUpdate(faxWS.Url,
                                                iFailures,
                                                (key, oldvalue) => iFailures);

                                            // The third and later consecutive failures on one
                                            // address push its usable time five minutes ahead. The
                                            // counter goes back to zero only after a send that
                                            // ends without an exception.
                                            if (iFailures > 2)
                                            {
                                                //If there are more than two failures, enforce a cooldown period of 5 minutes on this url.
                                                ConnectionUsable.AddOrUpdate(faxWS.Url,
                                                    DateTime.Now.Add(TimeSpan.FromSeconds(300)),
                                                    (key, oldvalue) => DateTime.Now.Add(TimeSpan.FromSeconds(300)));
                                            }
                                        }
                                    }
                                    // Goes on to the next attempt, which waits first and may pick
                                    // another address.
                                    continue;
                                }

                                // This check is an exact match on the message text, while the
                                // name-resolution check above matches a substring. Both depend on
                                // the framework's English message wording.
                                if (ex.Message.Equals("Unable to connect to the remote server"))
                                {
                                    AddHistory("Unable to connect to the remote server: Will attempt to send fax again", P2FDataAccess.Level.Info);

                                    if (url.Contains("|"))
                                    {
                                        lock (ConnectionStatusLocker)
                                        {
                                            var iFailures = ConnectionFailures.GetOrAdd(faxWS.Url, 0) + 1;
                                            ConnectionFailures.AddOrUpdate(faxWS.Url,
                                                iFailures,
                                                (key, oldvalue) => iFailures);

                                            if (iFailures > 2)
                                            {
                                                //If there are more than two failures, enforce a cooldown period of 5 minutes on this url.
                                                ConnectionUsable.AddOrUpdate(faxWS.Url,
                                                    DateTime.Now.Add(TimeSpan.FromSeconds(300)),
                                                    (key, oldvalue) => DateTime.Now.Add(TimeSpan.FromSeconds(300)));
                                            }
                                        }
                                    }
                                    continue;
                                }

                                // Any other WebException ends the send without a retry.
                                SubmissionErrorCode = -1;
                                SubmissionErrorString = string.Format("WebException occurred while sending fax: {0}", ex.Message);
                                return false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    AddHistory("Exception occurred while sending fax: {0}", ex.Message, P2FDataAccess.Level.Error);
                    log.Error("Exception while sending fax", ex);
                    SubmissionErrorCode = -1;
                    SubmissionErrorString = string.Format("Exception occurred while sending fax: {0}", ex.Message);
                    return false; 
                }

                // After a send that raised no exception, the address used gets its failure count
                // and cooldown cleared. This happens even when the service reports failure in
                // wsError.
                if (url.Contains("|"))
                {
                    lock (ConnectionStatusLocker)
                    {
                        ConnectionFailures.AddOrUpdate(faxWS.Url,
                                0,
                                (key, oldvalue) => 0);

                        ConnectionUsable.AddOrUpdate(faxWS.Url,
                            DateTime.Now.Subtract(TimeSpan.FromSeconds(10)),
                            (key, oldvalue) => DateTime.Now.Subtract(TimeSpan.FromSeconds(10)));
                    }
                }

                // Success comes from SendFaxEx. A service-side rejection is rethrown as
                // P2FLoginException rather than returned as false, so callers must catch it. That
                // exception is not caught by the Exception handler above, because it is raised
                // outside that try.
                if (!Success.Value)
                {
                    AddHistory("Error sending fax. Error Code: {0} Error String: {1}", wsError.ErrorCode, wsError.ErrorString, P2FDataAccess.Level.Error);
                    Success = false;
                    SubmissionErrorCode = wsError.ErrorCode;
                    SubmissionErrorString = wsError.ErrorString;

                    throw new P2FLoginException(SubmissionErrorCode, SubmissionErrorString);
                }

                Success = true;
                SubmissionErrorCode = wsError.ErrorCode;
                SubmissionErrorString = wsError.ErrorString;
                AddHistory("Successfully submitted fax. Return String: {0} TimeToFreePort: {1}", wsError.ErrorString, timeToFreePort, P2FDataAccess.Level.Info);
                AddHistory("Getting list of returned JobIds", P2FDataAccess.Level.Info);

                // Job ids are appended, so the list builds up across repeated sends on the same
                // instance.
                foreach (BlueRibbonIP.C3FaxWS.C3FaxWSProxy.FaxJobId jobId in faxJobIds)
                {
                    JobIdList.Add(jobId.JobId);
                    AddHistory("Returned JobId: {0}", jobId.JobId, P2FDataAccess.Level.Info);
                }

                return Success.Value;
            }
            finally
            {
                log.Debug("Exiting " + nameof(Send));
            }
        }

        /// <summary>
        /// Validates the credentials of the user by making an API call
        /// </summary>
        /// <returns>Error message or "success"</returns>
        public string ValidateCredentials()
        {
            try
            {
                // Builds its own client with its default URL, not the configured service location
                // or the injected instance.
                using (FaxWS client = new FaxWS())
                {
                    //Construct query
                    FaxCover[] covers;
                    BlueRibbonIP.C3FaxWS.C3FaxWSProxy.WSError error;

                    if (!client.GetFaxCoverList(ServiceUserName, ServicePassword, out covers, out error))
                        return error.ErrorString;

                    // An empty cover list is treated as a failed check.
                    if (covers.Length < 1)
                    {
                        return "Unable to validate credentials at this time";
                    }
                }
                //Return results
                return "success";
            }
            catch (Exception ex)
            {
                // Any failure is returned as its message text, so callers tell success only by
                // comparing with the string "success".
                return ex.Message;
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion Public Methods

        #region Protected Methods
        /// <summary>
        /// Only the web service client is released. No unmanaged state is held directly.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (faxWS != null)
                {
                    faxWS.Dispose();
                }
            }
        }
        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Determines if all required properties are valid. If they are not valid add a message to history.
        /// </summary>
        /// <returns>Returns true if valid; otherwise false.</returns>
        private bool Valid()
        {
            AddHistory("Validating required properties", P2FDataAccess.Level.Info);

            if (string.IsNullOrEmpty(serviceLocation))
            {
                AddHistory("ServiceLocation not provided. Required field for WebService", P2FDataAccess.Level.Error);
                return false;
            }

            if (string.IsNullOrEmpty(serviceUsername))
            {
                AddHistory("ServiceUsername not provided. Required field for WebService", P2FDataAccess.Level.Error);
                return false;
            }

            if (string.IsNullOrEmpty(accessToken))
            {
                AddHistory("AccessToken not provided. Required field for WebService", P2FDataAccess.Level.Error);
                return false;
            }

            if (string.IsNullOrEmpty(faxNumber))
            {
                AddHistory("FaxNumber not provided. Required field.", P2FDataAccess.Level.Error);
                return false;
            }

            // A message with a cover page is valid without files
            if (string.IsNullOrEmpty(coverName))
            {
                if (fileList == null || fileList.Count < 1)
                {
                    AddHistory("FileList contains no files to fax. Atleast one file required.", P2FDataAccess.Level.Error);
                    return false;
                }
            }

            AddHistory("Validation Passed", P2FDataAccess.Level.Info);
            return true;
        }

        #endregion Private Methods
    }
}
