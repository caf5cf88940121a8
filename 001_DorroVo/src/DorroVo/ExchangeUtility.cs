/*
 * Opens Exchange Web Services connections in two ways: an Office 365 one that signs the user in
 * interactively through MSAL and attaches the OAuth token, and one that uses network credentials
 * and finds the server by autodiscover or by a URL cached from an earlier call. Both set a 3.5
 * second timeout. Neither lets an exception escape: failures are logged and null is returned. On
 * the OAuth path, the messages of the whole exception chain are searched to report whether the
 * user cancelled sign-in.
 */
using log4net;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Identity.Client;
using System;
using System.Net;
using System.Text;

namespace DorroVo
{
    public static class ExchangeUtility
    {
        #region Data Members

        const string office365Url = "https://outlook.office365.com/EWS/Exchange.asmx";
        const string redirectUrl = "https://login.live.com/oauth20_desktop.srf";
        static readonly ILog log = LogManager.GetLogger(typeof(ExchangeUtility));

        #endregion Data Members

        #region Creating and Connecting to the Exchange Service

        /// <summary>
        /// Lets autodiscover follow a redirect only when the target uses https. A string that is
        /// not a valid absolute URI makes the Uri constructor throw.
        /// </summary>
        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            bool result = false;

            Uri redirectionUri = new Uri(redirectionUrl);

            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// The returned flag is true only when sign-in failed and the failure's message chain
        /// contains the cancellation text; a successful connection always returns false.
        /// </summary>
        public static (ExchangeService, bool) ConnectToService(string clientId)
        {
            ExchangeService service = new ExchangeService();
            service.Timeout = 3500; // Milliseconds
            service.Url = new Uri(office365Url);
            bool isCancelled = false;

            // The "organizations" tenant restricts sign-in to work or school accounts.
            var options = new PublicClientApplicationOptions
            {
                ClientId = clientId,
                TenantId = "organizations",
                RedirectUri =redirectUrl
            };

            var publicClientApp = PublicClientApplicationBuilder.CreateWithApplicationOptions(options).Build();
            var scopes = new[] { "EWS.AccessAsUser.All" };
            try
            {
                // Result blocks until the interactive sign-in finishes, and failures arrive
                // wrapped in an AggregateException. This is why the cancellation check walks the
                // inner exceptions.
                var result = publicClientApp.AcquireTokenInteractive(scopes).ExecuteAsync().Result;
                service.Credentials = new OAuthCredentials(result.AccessToken);
            }
            catch (Exception ex)
            {
                isCancelled = IsUserCancelled(ex);
                return (null, isCancelled);
            }

            return (service, isCancelled);
        }

        public static ExchangeService ConnectToService(UserCredential user, ITraceListener listener)
        {
            ExchangeService service = new ExchangeService();
            service.Timeout = 3500; // Milliseconds
            try
            {
                if (listener != null)
                {
                    service.TraceListener = listener;
                    service.TraceFlags = TraceFlags.All;
                    service.TraceEnabled = true;
                }
                service.Credentials = new NetworkCredential(user.UserName, user.Password);

                // Stores the discovered URL on the caller's UserCredential, so a later call with
                // the same object skips autodiscover.
                if (user.AutodiscoverUrl == null)
                {
                    service.AutodiscoverUrl(user.UserName, RedirectionUrlValidationCallback);
                    user.AutodiscoverUrl = service.Url;
                }
                else
                {
                    service.Url = user.AutodiscoverUrl;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return null;
            }

            return service;
        }

        private static bool IsUserCancelled(Exception exception)
        {
            StringBuilder exceptionMessages = exception.GetExceptionMessages();

            return exceptionMessages.ToString().Contains("User canceled authentication.");
        }

        /// <summary>
        /// Concatenates the outer and every inner message with no separator, logging each one on
        /// the way down.
        /// </summary>
        private static StringBuilder GetExceptionMessages(this Exception ex)
        {
            StringBuilder exMessage = new StringBuilder();
            exMessage.Append(ex.Message);
            log.Error(ex.Message, ex);
            while (ex.InnerException != null)
            {
                log.Error(ex.InnerException.Message, ex.InnerException);
                exMessage.Append(ex.InnerException.Message);
                ex = ex.InnerException;
            }

            return exMessage;
        }

        #endregion
    }
}
