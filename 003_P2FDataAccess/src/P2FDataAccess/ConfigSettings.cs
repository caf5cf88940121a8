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
        /// <summary>
        /// Each value below is read from the application settings on first use and then cached for
        /// the life of the process.
        /// </summary>
        private static ILog log = LogManager.GetLogger("Configuration");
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
            get
            {
                // Missing or non-numeric settings fall back to 3; for example "abc" makes
                // Convert.ToInt32 throw, the catch stores 3, and later reads return 3 without
                // looking again.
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
                            // An empty string converts to 0 rather than failing, so a blank
                            // setting yields zero attempts instead of the default.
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
            get
            {
                // Same caching and fallback as MaxAttemptsOnRetryableError, with a default of 30
                // seconds.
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

        public static string AccountManagementWebServiceUrl
        {
            get
            {
                // A missing or blank setting falls back to the built-in service address; once set,
                // the value is not reread.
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
            // Assigning null or empty makes the next read rebuild the default from the assembly
            // version.
            set
            {
                softwareClientVersion = value;
            }
        }
        public static string Office365ClientId
        {
            get
            {
                // Unlike the other settings, an empty cached value is treated as unset, so a read
                // that produced one is retried on the next access.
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
    }
}
