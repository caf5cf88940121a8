/*
 * Supplies the program's settings from the Application Configuration file, reading each one on
 * first access and keeping it in static memory for the life of the process. Five settings use
 * their own nullable or string fields with their own parsing and defaults. The rest, apart from
 * AssemblyVersion, go through Read, ReadBoolean and ReadInt32, which share the locked settings
 * dictionary as a cache. Properties with setters call Write, which updates that cache before
 * saving the value into the executable's configuration file, so a change is visible at once even
 * if the save fails. A value edited in the file after its first read is not seen by a getter that
 * has already cached it.
 */
using System;
using System.Linq;
using System.Reflection;
using log4net;

namespace P2FDataAccess
{
    /// <summary>
    /// Configuration elements constants, properties
    /// </summary>
    public static class ConfigSettings
    {
        private static ILog log = LogManager.GetLogger("Configuration");
        /// <summary>
        /// Null until the first get of MaxAttemptsOnRetryableError; from then on it holds the
        /// parsed or default value, and the configuration file is not read for it again.
        /// </summary>
        private static int? maxAttemptsOnRetryableError;
        private static int? secondsToSleepBetweenRetries;
        private static string softwareClientVersion;
        private static string accountManagementWebServiceUrl;
        private static string office365ClientId;

        /// <summary>
        /// Number of times to retry when a retryable error type 
        /// occurs
        /// </summary>
        public static int MaxAttemptsOnRetryableError
        {
            // A missing key and a value that Convert.ToInt32 cannot parse both settle on 3; for
            // example, five or 99999999999 land in the catch. Any number that parses, including
            // zero or a negative, is kept as it is.
            get
            {
                if (maxAttemptsOnRetryableError == null)
                {
                    log.Info("MaxAttemptsOnRetryableError not populated. Retrieving from App.Config");
                    if (System.Configuration.ConfigurationManager.AppSettings["MaxAttemptsOnRetryableError"] == null)
                    {
                        maxAttemptsOnRetryableError = 3;
                        log.WarnFormat("No MaxAttemptsOnRetryableError found in Application Configuration file. Setting to default value: {0}", maxAttemptsOnRetryableError);
                    }
                    else
                    {
                        try
                        {
                            maxAttemptsOnRetryableError = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["MaxAttemptsOnRetryableError"]);
                            log.InfoFormat("Retrieved MaxAttemptsOnRetryableError: {0} from Application Configuration file", maxAttemptsOnRetryableError);
                        }
                        catch
                        {
                            maxAttemptsOnRetryableError = 3;
                            log.InfoFormat("Error converting value {0} for  MaxAttemptsOnRetryableError from Application Configuration file. Setting to default value: {1}", System.Configuration.ConfigurationManager.AppSettings["MaxAttemptsOnRetryableError"], maxAttemptsOnRetryableError);
                        }
                    }
                }

                return maxAttemptsOnRetryableError.Value;
            }
        }

        /// <summary>
        /// Time in seconds to sleep between retries
        /// </summary>
        public static int SecondsToSleepBetweenRetries
        {
            // Follows the same pattern as MaxAttemptsOnRetryableError, with 30 seconds as the
            // default for both missing and unparsable values.
            get
            {
                if (secondsToSleepBetweenRetries == null)
                {
                    log.Info("SecondsToSleepBetweenRetries not populated. Retrieving from App.Config");
                    if (System.Configuration.ConfigurationManager.AppSettings["SecondsToSleepBetweenRetries"] == null)
                    {
                        secondsToSleepBetweenRetries = 30;
                        log.WarnFormat("No SecondsToSleepBetweenRetries found in Application Configuration file. Setting to default value: {0}", secondsToSleepBetweenRetries);
                    }
                    else
                    {
                        try
                        {
                            secondsToSleepBetweenRetries = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["SecondsToSleepBetweenRetries"]);
                            log.InfoFormat("Retrieved SecondsToSleepBetweenRetries: {0} from Application Configuration file", secondsToSleepBetweenRetries);
                        }
                        catch
                        {
                            secondsToSleepBetweenRetries = 30;
                            log.InfoFormat("Error converting value {0} for  SecondsToSleepBetweenRetries from Application Configuration file. Setting to default value: {1}", System.Configuration.ConfigurationManager.AppSettings["SecondsToSleepBetweenRetries"], secondsToSleepBetweenRetries);
                        }
                    }
                }

                return secondsToSleepBetweenRetries.Value;
            }
        }

        /// <summary>
        /// A missing key and a value that is empty or only whitespace both fall back to the
        /// built-in address. That address is then cached, so the field is never null after the
        /// first get.
        /// </summary>
        public static string AccountManagementWebServiceUrl
        {
            get
            {
                if (accountManagementWebServiceUrl == null)
                {
                    if (System.Configuration.ConfigurationManager.AppSettings["AccountManagementWebServiceUrl"] != null)
                    {
                        accountManagementWebServiceUrl = System.Configuration.ConfigurationManager.AppSettings["AccountManagementWebServiceUrl"];
                    }

                    if (string.IsNullOrWhiteSpace(accountManagementWebServiceUrl))
                    {
                        accountManagementWebServiceUrl = "https://amws.faxservice.example/acctmgmt/v4.5/acctmgmtws.asmx";
                    }
                }

                return accountManagementWebServiceUrl;
            }
        }

        public static string SoftwareClientVersion
        {
            get
            {
                if (string.IsNullOrEmpty(softwareClientVersion))
                {
                    softwareClientVersion = "P2F" + Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    log.InfoFormat("Software Client Version set to: {0}", softwareClientVersion);
                }

                return softwareClientVersion;
            }
            set
            {
                // Any value set here, including null, replaces the cached one without a check.
                softwareClientVersion = value;
            }
        }
        public static string Office365ClientId
        {
            get
            {
                // Like AccountManagementWebServiceUrl, a missing or blank value takes a fixed
                // fallback text. That fallback is not empty, so the IsNullOrEmpty check lets the
                // file be read only on the first get.
                if (string.IsNullOrEmpty(office365ClientId))
                {
                    if (System.Configuration.ConfigurationManager.AppSettings["Office365ClientId"] != null)
                    {
                        office365ClientId = System.Configuration.ConfigurationManager.AppSettings["Office365ClientId"];
                    }

                    if (string.IsNullOrWhiteSpace(office365ClientId))
                    {
                        office365ClientId = "YOUR_OFFICE365_CLIENT_ID";
                    }
                }

                return office365ClientId;
            }
        }

        /// <summary>
        /// Caches every setting handled by Read and Write, keyed by the appSettings key; it is also
        /// the lock object that both methods use.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> settings = new System.Collections.Generic.Dictionary<string, string>();

        /// <summary>
        /// Each getter of this kind goes through Read with its own default as the second argument.
        /// The first access reads the file and logs a warning if the key is missing; later accesses
        /// return the cached string.
        /// </summary>
        public static string AboutLogo { get { return Read("AboutLogo", ""); } }
        public static string AboutText { get { return Read("AboutText", ""); } }
        /// <summary>
        /// Read from the executing assembly on every access; it does not come from configuration
        /// and is not cached.
        /// </summary>
        public static string AssemblyVersion { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }
        public static string CompanyName { get { return Read("CompanyName", ""); } }
        public static string Splash { get { return Read("Splash", ""); } }
        public static bool IsBranded { get { return ReadBoolean("IsBranded", false); } }
        public static string EmailIdForTechnicalSupport { get { return Read("EmailIdForTechnicalSupport", ""); } }
        public static string SubjectForTechnicalSupport { get { return Read("SubjectForTechnicalSupport", "Print2Fax technical support"); } }
        /// <summary>
        /// ReadInt32 falls back to 7 both when the key is missing and when its text is not an
        /// integer.
        /// </summary>
        public static int LogFileCapturingDays { get { return ReadInt32("LogFileCapturingDays", 7); } }
        public static bool DisplayRememberCredentials { get { return ReadBoolean("DisplayRememberCredentials", true); } }
        public static bool DisplaySendDialog { get { return ReadBoolean("DisplaySendDialog", true); } }
        public static bool ExcludeSystemCoverPages { get { return ReadBoolean("ExcludeSystemCoverPages", false); } }
        public static bool RequireReferenceCode { get { return ReadBoolean("RequireReferenceCode", false); } }
        public static bool FirstRun { get { return ReadBoolean("FirstRun", true); } }
        public static bool IsCommandLineCredentialsPassed { get { return ReadBoolean("IsCommandLineCredentialsPassed", false); } }
        public static string DefaultAddressBook { get { return Read("DefaultAddressBook", "Default"); } }
        public static string TransportType { get { return Read("TransportType", "APIService"); } }
        public static string FaxWebServiceUrl { get { return Read("FaxWebServiceUrl", "https://faxws.faxservice.example/c3faxws/c3faxws.asmx"); } }
        public static string Authority { get { return Read("Authority", ""); } }
        public static string ClientId { get { return Read("ClientId", ""); } }
        public static string Scope { get { return Read("Scope", "openid offline_access"); } }
        public static string RedirectUri { get { return Read("RedirectUri", ""); } }
        public static string GrantType { get { return Read("GrantType", "password"); } }
        public static string ROPCEndPoint { get { return Read("ROPCEndPoint", ""); } }
        public static string TokenBaseAddress { get { return Read("TokenBaseAddress", ""); } }
        public static int AccessTokenThreshold { get { return ReadInt32("AccessTokenThreshold", 300); } }
        /// <summary>
        /// The default path, under the user's roaming application data folder, is built on every
        /// call but is stored only if the key is absent on the first read.
        /// </summary>
        public static string SpoolFolder { get { return Read("SpoolFolder", System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Print2Fax", "Spool")); } }

        /// <summary>
        /// These setters store a bool as its ToString form, True or False, which ReadBoolean parses
        /// back; every set writes the configuration file at once.
        /// </summary>
        public static bool AgreeLicenseAgreement { get { return ReadBoolean("AgreeLicenseAgreement", false); } set { Write("AgreeLicenseAgreement", value.ToString()); } }
        public static bool EnableRequiresLogin { get { return ReadBoolean("EnableRequiresLogin", true); } set { Write("EnableRequiresLogin", value.ToString()); } }
        public static bool DisableLogin { get { return ReadBoolean("DisableLogin", false); } set { Write("DisableLogin", value.ToString()); } }
        public static bool RememberCredentialsOnApplicationExit { get { return ReadBoolean("RememberCredentialsOnApplicationExit", false); } set { Write("RememberCredentialsOnApplicationExit", value.ToString()); } }
        /// <summary>
        /// String setters hand the value straight to Write. A null or empty value is therefore
        /// cached as given, and a later get returns it rather than the default because the key is
        /// now present.
        /// </summary>
        public static string WebServiceUsername { get { return Read("WebServiceUsername", ""); } set { Write("WebServiceUsername", value); } }
        public static string WebServicePassword { get { return Read("WebServicePassword", ""); } set { Write("WebServicePassword", value); } }
        public static string ServerSideCoverPageName { get { return Read("ServerSideCoverPageName", ""); } set { Write("ServerSideCoverPageName", value); } }
        public static string SenderName { get { return Read("SenderName", ""); } set { Write("SenderName", value); } }
        public static string SenderCompany { get { return Read("SenderCompany", ""); } set { Write("SenderCompany", value); } }
        public static string SenderFax { get { return Read("SenderFax", ""); } set { Write("SenderFax", value); } }
        public static string SenderPhone { get { return Read("SenderPhone", ""); } set { Write("SenderPhone", value); } }
        public static string MAPIProfile { get { return Read("MAPIProfile", ""); } set { Write("MAPIProfile", value); } }

        /// <summary>
        /// Reads a setting from the Application Configuration file once; a missing one takes the default.
        /// </summary>
        private static string Read(string key, string defaultValue)
        {
            lock (settings)
            {
                string value;
                // Only the first lookup of a key reaches ConfigurationManager. A missing key
                // caches its default, so its warning is logged once per process.
                if (!settings.TryGetValue(key, out value))
                {
                    value = System.Configuration.ConfigurationManager.AppSettings[key];
                    // Only a missing key takes the default; a key that is present with an empty
                    // value is kept as an empty string.
                    if (value == null)
                    {
                        value = defaultValue;
                        log.WarnFormat("No {0} found in Application Configuration file. Setting to default value: {1}", key, defaultValue);
                    }
                    settings[key] = value;
                }
                return value;
            }
        }

        private static bool ReadBoolean(string key, bool defaultValue)
        {
            bool value;
            // bool.TryParse accepts only true or false, in any case and with surrounding spaces;
            // text such as 1 or yes gives the default. The cached text is left as it is, so the
            // parse runs again on every call.
            return bool.TryParse(Read(key, defaultValue.ToString()), out value) ? value : defaultValue;
        }

        private static int ReadInt32(string key, int defaultValue)
        {
            int value;
            // int.TryParse uses the current culture and allows surrounding spaces and a sign. For
            // LogFileCapturingDays, a value of 14 gives 14, while 14 days or a number outside the
            // Int32 range gives 7.
            return int.TryParse(Read(key, defaultValue.ToString()), out value) ? value : defaultValue;
        }

        /// <summary>
        /// Keeps the new value and writes it back to the program's Application Configuration file.
        /// </summary>
        private static void Write(string key, string value)
        {
            lock (settings)
            {
                // The cache is updated before the save, so getters return the new value for the
                // rest of the process even when the save fails.
                settings[key] = value;
                try
                {
                    // ConfigurationUserLevel.None opens the configuration file of the running
                    // executable, which is the file AppSettings reads from.
                    System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
                    if (config.AppSettings.Settings[key] == null)
                    {
                        config.AppSettings.Settings.Add(key, value);
                    }
                    else
                    {
                        config.AppSettings.Settings[key].Value = value;
                    }
                    // Saving with Modified writes only the changed entries. RefreshSection makes
                    // the next AppSettings lookup reread the saved section instead of its earlier
                    // copy.
                    config.Save(System.Configuration.ConfigurationSaveMode.Modified);
                    System.Configuration.ConfigurationManager.RefreshSection("appSettings");
                }
                catch (Exception ex)
                {
                    // A failed save is logged and swallowed, so these setters do not throw when
                    // saving fails.
                    log.Error("Unable to save " + key + " to the Application Configuration file", ex);
                }
            }
        }
    }
}
