/*
 * Provides static helpers for the data access layer: trimming checks for strings, and conversion
 * of database, XML and text values into booleans, integers, strings and the program's enums. It
 * also cleans up fax numbers, writes a summary of a message's job fields into that message's
 * history, and keeps a job id counter in a file. The conversion helpers follow two styles. Some
 * log a warning and return a default on bad input, while ExtensionToFileType,
 * StringToMessageStoreType and StringToMessageType throw ArgumentException for an unknown value.
 * The only shared state is the logger and the lock object used by GetNextJobId.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using log4net;

namespace P2FDataAccess
{
    internal static class Utility
    {
        private static ILog log = LogManager.GetLogger("Utility");
        /// <summary>
        /// Guards the read, increment and write of the job id file, so two threads of this process
        /// cannot receive the same id.
        /// </summary>
        private static Object NextJobIdLocker = new Object();

        /// <summary>
        /// Returns true for null, an empty string or a string of only whitespace, such as three
        /// spaces. The trimmed copy stays local, and the caller's string is not changed.
        /// </summary>
        public static bool IsTrimStringNullOrEmpty(string value)
        {
            if (value == null)
            {
                return true;
            }

            //Strip out any leading or trailing space characters
            value = value.Trim();

            //Check for zero length strings
            if (value.Length == 0)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Applies the same test as the overload above, but replaces the caller's variable with its
        /// trimmed form, even when the result is true. A variable holding two spaces comes back as
        /// an empty string, while null stays null.
        /// </summary>
        public static bool IsTrimStringNullOrEmpty(ref string value)
        {
            if (value == null)
            {
                return true;
            }

            //Strip out any leading or trailing space characters
            value = value.Trim();

            //Check for zero length strings
            if (value.Length == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds a header entry and then one entry per job field to the message's history. Each
        /// string field is added only when it is not null or empty; JobScheduleStartType and
        /// Resolution are added every time because they are written through ToString.
        /// </summary>
        internal static void AddJobInformationToHistory(IMessage message)
        {
            // The whole block is skipped when History already contains "Fax Job Details", the same
            // header text that the first AddHistory call below adds.
            if (message.History.Contains("Fax Job Details") == false)
            {
                message.AddHistory("Fax Job Details", Level.Info);

                if (string.IsNullOrEmpty(message.CoverName) == false)
                {
                    message.AddHistory("Cover Name: " + message.CoverName, Level.Info);
                }

                if (string.IsNullOrEmpty(message.CoverSubject) == false)
                {
                    message.AddHistory("Cover Subject: " + message.CoverSubject, Level.Info);
                }

                if (string.IsNullOrEmpty(message.CoverText) == false)
                {
                    message.AddHistory("Cover Text: " + message.CoverText, Level.Info);
                }

                if (string.IsNullOrEmpty(message.EmailNotificationAddress) == false)
                {
                    message.AddHistory("Email Notification Address: " + message.EmailNotificationAddress, Level.Info);
                }

                if (string.IsNullOrEmpty(message.FaxNumber) == false)
                {
                    message.AddHistory("Fax Number: " + message.FaxNumber, Level.Info);
                }

                if (string.IsNullOrEmpty(message.JobExpiryDate) == false)
                {
                    message.AddHistory("Job Expiry Date: " + message.JobExpiryDate, Level.Info);
                }

                if (string.IsNullOrEmpty(message.JobScheduleStartDate) == false)
                {
                    message.AddHistory("Job Schedule Start Date: " + message.JobScheduleStartDate, Level.Info);
                }

                message.AddHistory("Job Schedule Start Type: " + message.JobScheduleStartType.ToString(), Level.Info);

                if (string.IsNullOrEmpty(message.RecipientAddress1) == false)
                {
                    message.AddHistory("Recipient Address1: " + message.RecipientAddress1, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientAddress2) == false)
                {
                    message.AddHistory("Recipient Address2: " + message.RecipientAddress2, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientCity) == false)
                {
                    message.AddHistory("Recipient City: " + message.RecipientCity, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientCompany) == false)
                {
                    message.AddHistory("Recipient Company: " + message.RecipientCompany, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientCountry) == false)
                {
                    message.AddHistory("Recipient Country: " + message.RecipientCountry, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientField1) == false)
                {
                    message.AddHistory("Recipient Field1: " + message.RecipientField1, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientField2) == false)
                {
                    message.AddHistory("Recipient Filed2: " + message.RecipientField2, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientField3) == false)
                {
                    message.AddHistory("Recipient Field3: " + message.RecipientField3, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientField4) == false)
                {
                    message.AddHistory("Recipient Field4: " + message.RecipientField4, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientField5) == false)
                {
                    message.AddHistory("Recipient Field5: " + message.RecipientField5, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientField6) == false)
                {
                    message.AddHistory("Recipient Field6: " + message.RecipientField6, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientField7) == false)
                {
                    message.AddHistory("Recipient Field7: " + message.RecipientField7, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientField8) == false)
                {
                    message.AddHistory("Recipient Field8: " + message.RecipientField8, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientField9) == false)
                {
                    message.AddHistory("Recipient Field9: " + message.RecipientField9, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientField10) == false)
                {
                    message.AddHistory("Recipient Field10: " + message.RecipientField10, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientField11) == false)
                {
                    message.AddHistory("Recipient Field11: " + message.RecipientField11, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientField12) == false)
                {
                    message.AddHistory("Recipient Field12: " + message.RecipientField12, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientFirstName) == false)
                {
                    message.AddHistory("Recipient First Name: " + message.RecipientFirstName, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientLastName) == false)
                {
                    message.AddHistory("Recipient Last Name: " + message.RecipientLastName, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientName) == false)
                {
                    message.AddHistory("Recipient Name: " + message.RecipientName, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientSecureCSID) == false)
                {
                    message.AddHistory("Recipient Secure CSID: " + message.RecipientSecureCSID, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientState) == false)
                {
                    message.AddHistory("Recipient State: " + message.RecipientState, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientTitle) == false)
                {
                    message.AddHistory("Recipient Title: " + message.RecipientTitle, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientVoiceNumber) == false)
                {
                    message.AddHistory("Recipient Voice Number: " + message.RecipientVoiceNumber, Level.Info);
                }

                if (string.IsNullOrEmpty(message.RecipientZipcode) == false)
                {
                    message.AddHistory("Recipient Zipcode: " + message.RecipientZipcode, Level.Info);
                }

                if (string.IsNullOrEmpty(message.ReferenceId) == false)
                {
                    message.AddHistory("ReferenceId: " + message.ReferenceId, Level.Info);
                }

                message.AddHistory("Resolution: " + message.Resolution.ToString(), Level.Info);

                if (string.IsNullOrEmpty(message.SenderCompany) == false)
                {
                    message.AddHistory("Sender Company: " + message.SenderCompany, Level.Info);
                }

                    if (string.IsNullOrEmpty(message.SenderCSID) == false)
                    {
                        message.AddHistory("Sender CSID: " + message.SenderCSID, Level.Info);
                    }

                    if (string.IsNullOrEmpty(message.SenderFax) == false)
                    {
                        message.AddHistory("Sender Fax: " + message.SenderFax, Level.Info);
                    }

                    if (string.IsNullOrEmpty(message.SenderName) == false)
                    {
                        message.AddHistory("Sender Name: " + message.SenderName, Level.Info);
                    }

                    if (string.IsNullOrEmpty(message.SenderPhone) == false)
                    {
                        message.AddHistory("Sender Phone: " + message.SenderPhone, Level.Info);
                    }

                if (string.IsNullOrEmpty(message.UserField1) == false)
                {
                    message.AddHistory("User Field1: " + message.UserField1, Level.Info);
                }

                if (string.IsNullOrEmpty(message.UserField2) == false)
                {
                    message.AddHistory("User Field2: " + message.UserField2, Level.Info);
                }

                if (string.IsNullOrEmpty(message.UserField3) == false)
                {
                    message.AddHistory("User Field3: " + message.UserField3, Level.Info);
                }

                if (string.IsNullOrEmpty(message.UserField4) == false)
                {
                    message.AddHistory("User Field4: " + message.UserField4, Level.Info);
                }

                if (string.IsNullOrEmpty(message.UserField5) == false)
                {
                    message.AddHistory("User Field5: " + message.UserField5, Level.Info);
                }

                if (string.IsNullOrEmpty(message.UserField6) == false)
                {
                    message.AddHistory("User Field6: " + message.UserField6, Level.Info);
                }

                if (string.IsNullOrEmpty(message.UserField7) == false)
                {
                    message.AddHistory("User Field7: " + message.UserField7, Level.Info);
                }

                if (string.IsNullOrEmpty(message.UserField8) == false)
                {
                    message.AddHistory("User Field8: " + message.UserField8, Level.Info);
                }

                if (string.IsNullOrEmpty(message.UserField9) == false)
                {
                    message.AddHistory("User Field9: " + message.UserField9, Level.Info);
                }

                if (string.IsNullOrEmpty(message.UserField10) == false)
                {
                    message.AddHistory("User Field10: " + message.UserField10, Level.Info);
                }

                if (string.IsNullOrEmpty(message.UserField11) == false)
                {
                    message.AddHistory("User Field11: " + message.UserField11, Level.Info);
                }
                if (string.IsNullOrEmpty(message.UserField12) == false)
                {
                    message.AddHistory("User Field12: " + message.UserField12, Level.Info);
                }
            }
        }

        /// <summary>
        /// Returns an empty string for null. Otherwise every character that is not an ASCII digit
        /// is removed, so +1 (555) 010-0199 becomes 15550100199. A log entry is made only when the
        /// text changed.
        /// </summary>
        internal static string CleanupFaxNumber(string faxNumber)
        {
            if (faxNumber == null)
            {
                return string.Empty;
            }

            //Remove any non-numeric characters
            System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex("[^0-9]+");
            string returnValue = rgx.Replace(faxNumber, "");

            if (returnValue != faxNumber)
            {
                log.InfoFormat("{0} input fax number cleaned up to {1}", faxNumber, returnValue);
            }

            return returnValue;
        }

        /// <summary>
        /// DBNull returns the default. Other values go through Convert.ToBoolean with the invariant
        /// culture: true and false strings parse in any case, numbers are true when not zero, and
        /// null gives false. Only InvalidCastException is caught, for example from a DateTime; a
        /// string such as yes raises FormatException, which reaches the caller.
        /// </summary>
        internal static bool DBNullToBoolean(object value, bool defaultIfNull)
        {
            bool returnValue = defaultIfNull;

            try
            {
                return value == DBNull.Value ?
                    defaultIfNull :
                    Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
            catch (InvalidCastException ice)
            {
                log.WarnFormat("Invalid Cast Exception to BOOLEAN: {0}", ice.Message);
                log.WarnFormat("Error converting value to BOOLEAN: {0}", value.ToString());
                log.WarnFormat("Will return default BOOLEAN value: {0}", defaultIfNull.ToString(CultureInfo.InvariantCulture));
            }
            return returnValue;
        }

        /// <summary>
        /// DBNull returns the default. Otherwise Convert.ToInt32 parses strings with surrounding
        /// spaces allowed and rounds doubles to the nearest even integer on a tie, so 2.5 gives 2
        /// and 3.5 gives 4. Overflow, argument and format errors, such as the string 4.5, return
        /// the default after three warnings; an InvalidCastException is not caught.
        /// </summary>
        internal static int DBNullToInt32(object value, int defaultIfNull)
        {
            int returnValue = defaultIfNull;

            try
            {
                return value == DBNull.Value ?
                defaultIfNull :
                Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            catch (OverflowException oe)
            {
                log.WarnFormat("Error converting: {0}", oe.Message);
                log.WarnFormat("Integer is to large to convert to Int32: {0}", value.ToString());
                log.WarnFormat("Will return default Int32 value: {0}", defaultIfNull.ToString(CultureInfo.InvariantCulture));
            }
            catch (ArgumentException ae)
            {
                log.WarnFormat("Error converting: {0}", ae.Message);
                log.WarnFormat("Argument not valid to convert Int32: {0}", value.ToString());
                log.WarnFormat("Will return default Int32 value: {0}", defaultIfNull.ToString(CultureInfo.InvariantCulture));
            }
            catch (FormatException fe)
            {
                log.WarnFormat("Error converting: {0}", fe.Message);
                log.WarnFormat("Error format exception while converting to Int32: {0}", value.ToString());
                log.WarnFormat("Will return default Int32 value: {0}", defaultIfNull.ToString(CultureInfo.InvariantCulture));
            }
            return returnValue;
        }

        /// <summary>
        /// DBNull becomes an empty string; any other value is converted with ToString and trimmed
        /// at both ends.
        /// </summary>
        internal static string DBNullToString(object value)
        {
            if (value != DBNull.Value)
            {
                return value.ToString().Trim();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Matches the extension in any case but without a leading dot, so pdf and PDF both give
        /// Pdf, while .pdf throws. Several extensions share one type; for example, DOC and DOCX
        /// both give Doc.
        /// </summary>
        internal static FileType ExtensionToFileType(string extension)
        {
            try
            {
                log.DebugFormat("Entering {0}", "ExtensionToFileType");
                switch (extension.ToUpperInvariant())
                {
                    case "TIF":
                        return FileType.TiffG3;
                    case "TIFF":
                        return FileType.TiffG3;
                    case "DOC":
                        return FileType.Doc;
                    case "DOCX":
                        return FileType.Doc;
                    case "PDF":
                        return FileType.Pdf;
                    case "RTF":
                        return FileType.Rtf;
                    case "XLS":
                        return FileType.Xls;
                    case "XLSX":
                        return FileType.Xls;
                    case "PPT":
                        return FileType.Ppt;
                    case "PPTX":
                        return FileType.Ppt;
                    case "VSD":
                        return FileType.Vsd;
                    case "VSDX":
                        return FileType.Vsd;
                    case "GIF":
                        return FileType.Gif;
                    case "JPG":
                        return FileType.Jpg;
                    case "JPEG":
                        return FileType.Jpg;
                    case "HTM":
                        return FileType.Html;
                    case "HTML":
                        return FileType.Html;
                    case "MHT":
                        return FileType.Mhtml;
                    case "MHTML":
                        return FileType.Mhtml;
                    case "PCL":
                        return FileType.Pcl;
                    case "TXT":
                        return FileType.Txt;
                    case "RF1":
                        return FileType.RF1;
                    case "RF2":
                        return FileType.RF2;
                    default:
                        // An unknown extension raises ArgumentException with the resource text
                        // followed by the extension; the finally block still logs the exit.
                        throw new ArgumentException(Resources.UnableToConvertExtensionToFileType + extension);
                }
            }
            finally
            {
                log.DebugFormat("Exiting {0}", "ExtensionToFileType");
            }
        }

        /// <summary>
        /// Prefixes 1 only when the text is exactly 10 characters long and does not already start
        /// with 1, so 5550100199 becomes 15550100199. An 11-character number, or a 10-character one
        /// starting with 1, is returned unchanged. The test counts characters, not digits, so any
        /// punctuation left in the text changes the result.
        /// </summary>
        internal static string FixupDomesticNumber(string faxNumber)
        {
            string returnValue = faxNumber;

            if (faxNumber.Length == 10 && faxNumber.StartsWith("1") == false)
            {
                returnValue = "1" + faxNumber;
            }

            if (returnValue != faxNumber)
            {
                log.InfoFormat("{0} input fax number modified to {1}", faxNumber, returnValue);
            }

            return returnValue;
        }

        /// <summary>
        /// Formats the date time string as a round-trip (ISO 8601) local time string
        /// </summary>
        internal static string FormatJobScheduledStartDate(string dateTimeString)
        {
            // Text that is only whitespace counts as missing here and raises
            // ArgumentNullException.
            if (Utility.IsTrimStringNullOrEmpty(dateTimeString))
            {
                throw new ArgumentNullException("dateTime cannot be NULL OR EMPTY");
            }

            // Convert.ToDateTime parses with the current culture. Rebuilding from Ticks with
            // DateTimeKind.Local makes the round-trip format end with the machine's UTC offset,
            // such as +02:00, instead of Z or no offset.
            DateTime validatedDateTime = new DateTime(Convert.ToDateTime(dateTimeString).Ticks, DateTimeKind.Local);
            return validatedDateTime.ToString("o");
        }

        /// <summary>
        /// Reads the whole file into memory. A missing file raises the usual File.ReadAllBytes
        /// exceptions, and a file of zero bytes raises ArgumentException with the resource message;
        /// the exit is logged in either case.
        /// </summary>
        internal static byte[] GetBytesFromFile(string path)
        {
            try
            {
                log.DebugFormat("Entering {0}", "GetBytesFromFile");
                byte[] returnValue = null;

                returnValue = File.ReadAllBytes(path);

                if (returnValue == null || returnValue.Length < 1)
                {
                    returnValue = null;
                    throw new ArgumentException(Resources.FileDidNotContainAnyData);
                }

                return returnValue;
            }
            finally
            {
                log.DebugFormat("Exiting {0}", "GetBytesFromFile");
            }
        }

        /// <summary>
        /// Null is treated as empty before the switch, and matching ignores case. Null or empty
        /// text logs one warning and gives Immediate. Any other unknown text, such as later, leaves
        /// the switch, logs two warnings and also gives Immediate, so no input throws.
        /// </summary>
        internal static JobScheduleStartType StringToJobScheduleStartType(string value)
        {
            switch ((value ?? string.Empty).ToUpperInvariant())
            {
                case "IMMEDIATE":
                    return JobScheduleStartType.Immediate;
                case "SCHEDULED":
                    return JobScheduleStartType.Scheduled;
                default:
                    if (string.IsNullOrEmpty(value))
                    {
                        log.Warn("No JobScheduleStartType defined. Setting to immediate");
                        return JobScheduleStartType.Immediate;
                    }
                    break;
            }
            log.WarnFormat("Invalid JobScheduleStartType: {0}", value);
            log.Warn("Setting default to immediate");
            return JobScheduleStartType.Immediate;
        }

        /// <summary>
        /// Matching ignores case; an unknown value raises ArgumentException with the resource text
        /// followed by the value.
        /// </summary>
        internal static MessageStoreType StringToMessageStoreType(string value)
        {
            switch (value.ToUpperInvariant())
            {
                case "FOLDER":
                    return MessageStoreType.Folder;
                case "BIOSITE":
                    return MessageStoreType.BioSite;
                case "GIS":
                    return MessageStoreType.GIS;
                case "FPAS":
                    return MessageStoreType.FPAS;
                case "FTFCL":
                    return MessageStoreType.FTFCL;
                case "PSB":
                    return MessageStoreType.PSB;
                case "RIGHTFAX":
                    return MessageStoreType.RightFax;
                default:
                    throw new ArgumentException(Resources.UnknownMessageStoreType + value);
            }
        }

        /// <summary>
        /// Accepts only WEBSERVICE or EMAILCLIENT, in any case; anything else raises
        /// ArgumentException.
        /// </summary>
        internal static MessageType StringToMessageType(string value)
        {
            switch (value.ToUpperInvariant())
            {
                case "WEBSERVICE":
                    return MessageType.WebServiceMessage;
                case "EMAILCLIENT":
                    return MessageType.EmailClientMessage;
                default:
                    throw new ArgumentException(Resources.UnknownMessageType + value);
            }
        }

        /// <summary>
        /// Standard and Low both give Low, and Fine and High both give High. Null, empty and
        /// unknown text all end at High, with one warning for a missing value and two for an
        /// unknown one.
        /// </summary>
        internal static ResolutionType StringToResolutionType(string value)
        {
            switch ((value ?? string.Empty).ToUpperInvariant())
            {
                case "STANDARD":
                    return ResolutionType.Low;
                case "FINE":
                    return ResolutionType.High;
                case "LOW":
                    return ResolutionType.Low;
                case "HIGH":
                    return ResolutionType.High;
                default:
                    if (string.IsNullOrEmpty(value))
                    {
                        log.Warn("No ResolutionType defined. Setting to High");
                        return ResolutionType.High;
                    }
                    break;
            }
            log.WarnFormat("Invalid ResolutionType: {0}", value);
            log.Warn("Setting default to High");
            return ResolutionType.High;
        }

        internal static bool RowToBoolean(System.Data.DataRow dataRow, string columnName)
        {
            return Utility.RowToBoolean(dataRow, columnName, false);
        }

        /// <summary>
        /// A null row throws ArgumentNullException. A column missing from the row's table returns
        /// defaultValue without reading anything, so the column can be absent from the table.
        /// </summary>
        internal static bool RowToBoolean(System.Data.DataRow dataRow, string columnName, bool defaultValue)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            if (dataRow.Table.Columns.Contains(columnName) == false)
            {
                return defaultValue;
            }

            return Utility.ToBoolean(dataRow[columnName], defaultValue);
        }

        internal static bool ToBoolean(object value)
        {
            return Utility.ToBoolean(value, false);
        }

        /// <summary>
        /// Unlike DBNullToBoolean, this method catches every conversion failure, so yes or a
        /// DateTime returns the default after two warnings. Null and DBNull return the default
        /// without a warning.
        /// </summary>
        internal static bool ToBoolean(object value, bool defaultValue)
        {
            if (value == System.DBNull.Value)
            {
                return defaultValue;
            }

            if (value == null)
            {
                return defaultValue;
            }

            try
            {
                return Convert.ToBoolean(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                log.WarnFormat("Error converting value to BOOLEAN: {0}", value);
                log.WarnFormat("Will return default BOOLEAN value: {0}", defaultValue);
            }
            return defaultValue;
        }

        internal static string ToString(object value)
        {
            return Utility.ToString(value, "");
        }

        /// <summary>
        /// Null, DBNull and a string of only whitespace return the default. Other strings are
        /// returned untrimmed, keeping any leading or trailing spaces. Non-string values use the
        /// invariant culture, so a double 1.5 becomes 1.5 even where the current culture uses a
        /// comma.
        /// </summary>
        internal static string ToString(object value, string defaultValue)
        {
            if (value == System.DBNull.Value || value == null)
            {
                return defaultValue;
            }

            if (value is string)
            {
                if (Utility.IsTrimStringNullOrEmpty(value.ToString()))
                {
                    return defaultValue;
                }
            }

            try
            {
                return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                log.WarnFormat("Error converting value to STRING: {0}", value);
                log.WarnFormat("Will return default STRING value: {0}", defaultValue);
            }
            return defaultValue;
        }

        /// <summary>
        /// The XmlNode indexer returns the first child element with the given name, not an
        /// attribute. When no such element exists, the null reference is caught and an empty string
        /// is returned; any other failure also returns an empty string.
        /// </summary>
        public static string GetAttributeValue(System.Xml.XmlNode xNode, string attributeToFind)
        {
            string returnValue = string.Empty;

            try
            {
                returnValue = xNode[attributeToFind].InnerText;
            }
            catch { }

            return returnValue;
        }

        /// <summary>
        /// A missing child element and text that Convert.ToInt32 cannot parse both return 0, the
        /// same result as a stored zero.
        /// </summary>
        public static int GetAttributeValueInt(System.Xml.XmlNode xNode, string attributeToFind)
        {
            int returnValue = 0;

            try
            {
                returnValue = Convert.ToInt32(xNode[attributeToFind].InnerText);
            }
            catch { }

            return returnValue;
        }

        /// <summary>
        /// Reads the last id from the file, adds one, writes the new id back and returns it. With
        /// no file, the first id is 1; text that does not parse as an integer counts as 0, so the
        /// next id is again 1. The lock covers only threads of this process.
        /// </summary>
        public static int GetNextJobId(string JobIdFileName)
        {
            int jobIdValue = 0;

            lock (NextJobIdLocker)
            {
                if (System.IO.File.Exists(JobIdFileName))
                {
                    // Parsing goes through DBNullToInt32, so surrounding spaces or a trailing
                    // newline in the file are accepted.
                    jobIdValue = Utility.DBNullToInt32(System.IO.File.ReadAllText(JobIdFileName), 0);
                }

                jobIdValue++;

                // The d format writes a plain decimal number with no separators, which the parse
                // above reads back.
                System.IO.File.WriteAllText(JobIdFileName, jobIdValue.ToString("d"));
            }

            return jobIdValue;
        }
    }
}
