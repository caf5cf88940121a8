/*
 * Logs a user in through a password-grant token request and keeps the result in the shared
 * GlobalData state. The request sends the entered or configured credentials as form data, and the
 * reply gives the access token, its expiry, a customer id claim and the credentials that were
 * used. ProcessLogin and ProcessAutoLogin both lead to LoginWithROPC, which calls
 * AuthenticateAndGetAccessToken and then finds the per-user account file and loads the account.
 * ValidateAccessToken and GetNewAccessToken reuse the credentials that
 * AuthenticateAndGetAccessToken stored in GlobalData. Failed requests reach the caller as
 * P2FLoginException, carrying the HTTP status code or -2 when the connection failed.
 */
using log4net;
using P2FModels;
using System;
using System.Linq;
using System.Windows;
using Print2Fax.Interface;

namespace Print2Fax.Service
{
    using Newtonsoft.Json;
    using P2FDataAccess;
    using Prism.Events;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Security.Claims;
    using System.Threading.Tasks;
    using System.IdentityModel.Tokens.Jwt;
    using log4net;
    using System.Windows;
    using System.Collections.Generic;
    using System.Net.Http.Headers;
    using Microsoft.IdentityModel.Tokens;

    using Cursor = System.Windows.Forms.Cursor;
    using Cursors = System.Windows.Forms.Cursors;

    /// <summary>
    /// Keeps the typed credentials and the auto-login flags for one instance, while the token state
    /// lives in GlobalData and is shared.
    /// </summary>
    public class GenericLoginService : ILoginService
    {
        /// <summary>
        /// Used only to hand loginService to the login view through LoginServiceEvent.
        /// </summary>
        private IEventAggregator eventAggregator;

        private LoginService loginService;

        public string Username { get; set; }

        public string Password { get; set; }

        public bool RememberLogin { get; set; }

        public bool IsAutoLogin { get; set; }

        private static ILog log = LogManager.GetLogger(typeof(GenericLoginService));

        public GenericLoginService(IEventAggregator eventAggregator, LoginService loginService)
        {
            this.eventAggregator = eventAggregator;
            this.loginService = loginService;
        }

        /// <summary>
        /// Has no await, so the returned task is already complete when the method returns. The
        /// result comes from GlobalData.HasLogin and not from the view.
        /// </summary>
        public async Task<bool> InitiateLogin(ILoginViewModel viewModel)
        {
            try
            {
                log.DebugFormat("Entering Procedure : {0}", nameof(InitiateLogin));
                log.InfoFormat("Opening login window.");

                var loginView = new Views.Login();

                // Pass the login service
                eventAggregator.GetEvent<LoginServiceEvent>().Publish(loginService);

                // An owned WPF window stays above the main window and is centred relative to it
                // when set up that way.
                loginView.Owner = Application.Current.MainWindow;

                // Set the busy cursor when the login view closes
                loginView.Closing += (s, e) =>
                {
                    log.Info("Login window closing");
                    // The busy cursor tells the user that work continues after the dialog closes.
                    // Nothing in this class resets it.
                    Cursor.Current = Cursors.WaitCursor;
                };

                loginView.ShowDialogWindow(false);
                // HasLogin is set to true only by a successful authentication. LogOut does not
                // clear it, so a login from earlier also yields true here.
                return GlobalData.HasLogin;
            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", nameof(InitiateLogin));
            }
        }

        /// <summary>
        /// Returns true without clearing any token, credential or GlobalData value.
        /// </summary>
        public bool LogOut()
        {
            return true;
        }

        public async Task<bool> ProcessLogin()
        {
            try
            {
                log.DebugFormat("Entering Procedure : {0}", nameof(ProcessLogin));
                log.InfoFormat("Initiating the login process.");

                // Catches only null or empty values, so a password of spaces still goes to the
                // server. ProcessAutoLogin trims its values before calling this method.
                if (string.IsNullOrEmpty(this.Username) ||
                    string.IsNullOrEmpty(this.Password))
                {
                    log.InfoFormat("Username or Password is empty.");
                    Messages.ShowWarningMessage("Invalid credentials", IsAutoLogin);
                    return false;
                }

               // A false result is possible only from LoginWithROPC. Server and connection
               // failures come back as exceptions instead.
               return await LoginWithROPC(Username, this.Password);

            }

            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", nameof(ProcessLogin));
            }
        }

        /// <summary>
        /// Case 1: the token has expired, so a new one is requested. Case 2: it expires within
        /// ConfigSettings.AccessTokenThreshold seconds, so a new one is also requested. Case 3:
        /// otherwise it is kept. Example with a threshold of 300: 120 seconds left renews the
        /// token, and 600 seconds left returns true at once.
        /// </summary>
        public async Task<bool> ValidateAccessToken(bool showExpiryPopup = true)
        {
            try
            {
                log.DebugFormat("Entering Procedure : {0}", nameof(ValidateAccessToken));
                log.InfoFormat("Validating access token.");

                var accessTokenExpiry = GlobalData.AccessTokenExpiresAt;
                bool isValid;

                if (accessTokenExpiry < DateTimeOffset.Now)
                {
                    log.InfoFormat("Access token expired, attempting to obtain new token");
                    // Uses the credentials stored by the last successful authentication. If none
                    // exist, the request carries null username and password fields.
                    isValid = await AuthenticateAndGetAccessToken(GlobalData.UserName, GlobalData.Password);
                }

                else
                {

                    log.InfoFormat("Access token is valid. Expiry is set to {0}", accessTokenExpiry);
                    // Any renewal that fails throws instead of returning false.
                    if ((accessTokenExpiry - DateTimeOffset.Now).TotalSeconds > ConfigSettings.AccessTokenThreshold)
                    {
                        log.InfoFormat("Access token is valid.");
                        isValid = true;

                    }
                    else
                    {
                        log.InfoFormat("Attempting to obtain new access token as its validity expires soon");
                        isValid = await AuthenticateAndGetAccessToken(GlobalData.UserName, GlobalData.Password);

                    }
                }

                return isValid;
            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", nameof(ValidateAccessToken));
            }
        }

        /// <summary>
        /// Method to take username,password as input and validate it and returns true
        /// if credentials are valid.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        private async Task<bool> LoginWithROPC(string userName, string password)
        {
            try
            {
                log.DebugFormat("Entering Procedure : {0}", nameof(LoginWithROPC));

                log.InfoFormat("Login process begins for the user {0}", userName);

                if (await AuthenticateAndGetAccessToken(userName, password))
                {
                    log.InfoFormat("Login got successfull for the user {0}", userName);

                    // GlobalData.UserName was just set to userName by the authentication call, so
                    // the path belongs to the user who has just logged in.
                    P2FDataAccessService.UserAccountFilePath = GlobalData.GetAccountFilePath(GlobalData.UserName);

                    // The existence of the account file is the only test for a first login.
                    if (File.Exists(P2FDataAccessService.UserAccountFilePath))
                    {
                        log.InfoFormat("Not first login for the user", userName);

                        GlobalData.IsFirstLogin = false;

                    }

                    else
                    {
                        log.InfoFormat("First login for the user", userName);

                        GlobalData.IsFirstLogin = true;
                    }

                    // This method gets the user account details
                    // which will be required on the next steps. (Do not remove)
                    await Task.Run(() => P2FDataAccessService.GetUserAccount());

                    return true;
                }
                else
                {
                    log.InfoFormat("Login failed for the user {0}", userName);

                    return false;
                }
            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", nameof(LoginWithROPC));
            }
        }

        /// <summary>
        /// Returns true only for an HTTP 200 reply and never returns false. Every other outcome
        /// throws, and GlobalData is left unchanged unless the token reply is read successfully.
        /// </summary>
        public async Task<bool> AuthenticateAndGetAccessToken(string userName, string password)
        {
            try
            {
                log.DebugFormat("Entering Procedure : {0}", nameof(AuthenticateAndGetAccessToken));

                log.InfoFormat("Initiating authentication process.");

                // Sent as application/x-www-form-urlencoded. The grant type, client id and scope
                // come from configuration, and the user supplies only the name and password.
                var data = new Dictionary<string, string>
                 {
                    { "client_id", ConfigSettings.ClientId },
                    { "scope", ConfigSettings.Scope },
                    { "grant_type", ConfigSettings.GrantType },
                    { "username", userName },
                    { "password", password }
                 };

                // A new client is created for each call and disposed when the call ends.
                using (var client = new HttpClient())
                {
                    try
                    {
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                        log.InfoFormat("Initiating ROPC call for the user {0}", userName);
                        var response = await client.PostAsync(ConfigSettings.ROPCEndPoint, new FormUrlEncodedContent(data));

              
                        // Only 200 counts as success. Any other status, including other 2xx codes,
                        // leads to the exception below.
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            log.InfoFormat("Authentication got sucessfull for the user {0}", userName);

                            // The body is read synchronously through Result and then deserialised.
                            var ropcResponse = JsonConvert.DeserializeObject<ROPCResponse>(response.Content.ReadAsStringAsync().Result);
                            string tokenString = ropcResponse.access_token;
                            // Decoded only to read its claims for the customer id below.
                            var Token = new JwtSecurityTokenHandler().ReadToken(tokenString) as JwtSecurityToken;

                            GlobalData.UserName = userName;
                            GlobalData.Password = password;
                            GlobalData.AccessToken = ropcResponse.access_token;
                            GlobalData.AccessTokenExpiresIn = ropcResponse.expires_in;
                            // The expiry is measured from the local clock when the reply arrives.
                            // For example, expires_in 3600 gives now plus one hour.
                            GlobalData.AccessTokenExpiresAt = DateTimeOffset.Now.AddSeconds(ropcResponse.expires_in);
                            // First throws if the ctOwnerCustomerId claim is missing, and
                            // Convert.ToInt32 throws if its value is not numeric. Either exception
                            // is logged and rethrown after the credentials and token are already
                            // stored but before HasLogin is set.
                            GlobalData.CustomerID = Convert.ToInt32(Token.Claims.First(claim => claim.Type == "ctOwnerCustomerId").Value);

                            // Set last, so HasLogin becomes true only after every earlier field
                            // was stored without error.
                            GlobalData.HasLogin = true;
                            log.InfoFormat("Updated logged in informations.");
                            return true;
                        }

                        else
                        {
                            log.InfoFormat("Authentication failed for the user {0}", userName);

                            // Carries the HTTP status code so callers can tell the failures apart.
                            // It is logged by a handler below and then propagates.
                            throw new P2FLoginException((int)response.StatusCode, "Authentication failed");
                        }

                    }
                    catch (HttpRequestException argEx)
                    {
                        log.Error("Unhandled error while attempting Authentication API: " + argEx);

                        // Handling the particular case where client does not have internet connection
                        if (argEx.InnerException is WebException webEx &&
                            webEx.Status == WebExceptionStatus.ConnectFailure)
                        {
                            throw new P2FLoginException(-2, argEx.Message, argEx);
                        }
                        else
                        {
                            throw;
                        }
                    }
                    catch (Exception argEx)
                    {
                        log.Error("Unhandled error while attempting Authentication API: " + argEx);

                        throw;
                    }
                }
            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", nameof(AuthenticateAndGetAccessToken));
            }
        }

        /// <summary>
        /// Writes the trimmed values back into ConfigSettings, so later readers see them trimmed.
        /// Trim throws if either setting is null.
        /// </summary>
        public async Task<bool> ProcessAutoLogin()
        {
            try
            {
                log.DebugFormat("Entering Procedure : {0}", nameof(ProcessAutoLogin));

                log.InfoFormat("Initiating auto login process.");

                ConfigSettings.WebServiceUsername = ConfigSettings.WebServiceUsername.Trim();
                ConfigSettings.WebServicePassword = ConfigSettings.WebServicePassword.Trim();
                Username = ConfigSettings.WebServiceUsername;
                Password = ConfigSettings.WebServicePassword;
                RememberLogin = ConfigSettings.RememberCredentialsOnApplicationExit;
                // IsAutoLogin is never reset in this class, so later logins on this instance also
                // pass true to the warning message.
                IsAutoLogin = true;
                return await this.ProcessLogin();
            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", nameof(ProcessAutoLogin));
            }
        }

        /// <summary>
        /// Forces a renewal with the stored credentials whatever the current expiry.
        /// ValidateAccessToken renews only when the token has expired or is close to it.
        /// </summary>
        public async Task<bool> GetNewAccessToken()
        {
            try
            {
                log.InfoFormat("Initiating process to get new access token.");
                return await AuthenticateAndGetAccessToken(GlobalData.UserName, GlobalData.Password);

            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", nameof(GetNewAccessToken));
            }
        }
    }
}
