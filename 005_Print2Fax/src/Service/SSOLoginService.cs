/*
 * Signs a user in through an OpenID Connect authorization-code flow shown in an embedded browser
 * window, then keeps the session alive by refreshing the access token on a timer. InitiateLogin
 * runs the interactive flow and reads the user name and customer id from the returned claims. It
 * then hands the token response to SetTokenAndInitiateTimer, which copies the tokens into
 * GlobalData and schedules AccessTokenTimer_Elapsed 30 seconds before expiry. ProcessAutoLogin and
 * ValidateAccessToken reuse tokens already in GlobalData, refreshing them through
 * GetNewAccessToken when they have expired or are close to expiry. DisposeSSOConfig clears the
 * shared tokens and stops the timer on logout or on a failed login.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using IdentityModel.Client;
using IdentityModel.OidcClient;
using Print2Fax.Helpers;
using Print2Fax.Interface;
using Print2Fax.Views;
using Microsoft.Web.WebView2.Wpf;
using P2FDataAccess;
using P2FModels;
using log4net;
using System.Timers;
using System.Windows;
using Application = System.Windows.Forms.Application;
using Cursors = System.Windows.Forms.Cursors;
using IdentityModel.OidcClient.Browser;

namespace Print2Fax.Service
{
    public class SSOLoginService : ILoginService
    {
        /// <summary>
        /// Latest tokens held by this instance alongside GlobalData; both are set from the login
        /// result or refresh response before SetTokenAndInitiateTimer runs its emptiness checks.
        /// </summary>
        private string accessToken, refreshToken;
        /// <summary>
        /// One timer shared by login, validation and refresh. DisposeSSOConfig sets it to null, and
        /// each scheduling method recreates it when null, so any new user must check for null
        /// first.
        /// </summary>
        private System.Timers.Timer refreshTokenTimer = new System.Timers.Timer();
        /// <summary>
        /// Filled from the ctOwnerCustomerId claim; a value of zero or less makes InitiateLogin
        /// fail. Without that claim it keeps its previous value, which is 0 on a new instance.
        /// </summary>
        public int CustomerId;
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private LoginService _loginService;

        public string Username { get; set; }
        public string Password { get; set; }
        public bool RememberLogin { get; set; }
        public bool IsAutoLogin { get; set; }

        public SSOLoginService(LoginService loginService)
        {
            _loginService = loginService;
        }

        /// <summary>
        /// Returns true only when the browser login succeeds, a positive customer id is found and
        /// the token timer is scheduled. A user cancel returns false, while other login errors and
        /// connection failures throw P2FLoginException.
        /// </summary>
        public async Task<bool> InitiateLogin(ILoginViewModel viewModel)
        {
            bool result = false;

            try
            {
                log.DebugFormat("Entering Procedure : {0}", "InitiateLogin");
                log.InfoFormat("Initiating the process to open login browser");

                // The wait cursor stays up until the browser window's Loaded handler restores it.
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                SSOLogin window = new SSOLogin();
                // Each call builds a fresh window and client, so no browser state carries over
                // between attempts.
                OidcClient oidcClient = new OidcClient(new OidcClientOptions
                {
                    Authority = ConfigSettings.Authority,
                    ClientId = ConfigSettings.ClientId,
                    Scope = ConfigSettings.Scope,
                    RedirectUri = ConfigSettings.RedirectUri,
                    Browser = new EmbeddedBrowserHelper(window),

                    Flow = OidcClientOptions.AuthenticationFlow.AuthorizationCode
                });
                log.Debug("OidcClient has been initialized.");

                // Once the window starts closing, the busy indicator is shown while LoginAsync
                // completes and the result is processed.
                window.Closing += (s, e) =>
                {
                    log.Info("Closing browser(SSO Login) window");
                    System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                    viewModel.EnableBusyIndicator = true;
                    viewModel.BusyContent = "Please Wait";
                };

                window.Loaded += (s, e) =>
                {
                    log.Info("Browser (SSO Login) window loaded");
                    viewModel.EnableBusyIndicator = false;
                    System.Windows.Forms.Cursor.Current = Cursors.Default;
                };

                window.OidcClient = oidcClient;

                LoginResult loginResult;
                try
                {
                    log.Debug("Loading login window...");
                    // ConfigureAwait(false) means the rest of this method may continue on a
                    // thread-pool thread rather than the UI thread.
                    loginResult = await oidcClient.LoginAsync().ConfigureAwait(false);
                }
                catch (InvalidOperationException invalidOPException)
                {
                    log.Error("Unexpected Error on loading web browser : ", invalidOPException);

                    // A connection failure nested as InvalidOperationException, then
                    // HttpRequestException, then WebException with ConnectFailure is mapped to
                    // error code -2; any other InvalidOperationException is rethrown unchanged.
                    if (invalidOPException.InnerException is HttpRequestException httpRequestException && httpRequestException.InnerException is WebException webException &&
                        webException.Status == WebExceptionStatus.ConnectFailure)
                    {
                        throw new P2FLoginException(-2, invalidOPException.Message, invalidOPException);
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Unexpected Error on loading web browser : ", ex);
                    throw;
                }

                if (loginResult.IsError)
                {
                    string errorMessage = string.Empty;
                    // A user cancel is the only error that returns false instead of throwing, so
                    // the error log at the end of this block is reached only on that path.
                    if (loginResult.Error == "UserCancel")
                    {
                        errorMessage = "The sign-in window was closed before authorization was completed.";

                    }
                    else
                    {

                        // Error texts containing these markers get their own codes, -10222 and
                        // -10223, so callers can tell them apart; anything else becomes code -1
                        // carrying the raw error text.
                        if (loginResult.Error.Contains("IDX10222"))
                        {
                            errorMessage = loginResult.Error;
                            throw new P2FLoginException(-10222, errorMessage);
                        }
                        else if (loginResult.Error.Contains("IDX10223"))
                        {
                            errorMessage = loginResult.Error;
                            throw new P2FLoginException(-10223, errorMessage);
                        }
                        else
                        {
                            errorMessage = loginResult.Error;
                            throw new P2FLoginException(-1, errorMessage);
                        }
                    }
                    log.Error(string.Concat("Error occurs when login with SSO : ", errorMessage));
                    return false;
                }

                log.Debug("Logged-in successfully");

                result = true;
                //update user inforamtion accesss, refresh tokens, access token expires
                PopulateUserClaims(loginResult.User);

                accessToken = loginResult.AccessToken;
                refreshToken = loginResult.RefreshToken;
                // A missing or non-positive customer id fails the login, but GlobalData still
                // receives the user name and id below before the cleanup runs.
                if (CustomerId <= 0)
                {
                    log.ErrorFormat("Invalid CustomerId : {0} for the user {1}", CustomerId, Username);
                    result = false;
                }
                GlobalData.UserName = Username;
                GlobalData.CustomerID = CustomerId;
                if (result)
                {
                    // The timer is scheduled only after the customer id check passes; a response
                    // with no positive ExpiresIn or with an empty token also fails the login here.
                    result = SetTokenAndInitiateTimer(loginResult.TokenResponse);
                    if (!result)
                    {
                        log.ErrorFormat("Error occurred while initiating the timer");
                    }
                }

                // Account data is loaded on a thread-pool thread only after the tokens are in
                // GlobalData; its return value does not change result.
                if (result)
                    await Task.Run(() => P2FDataAccessService.GetUserAccount());

                // Any failure after the tokens were received wipes them from GlobalData and stops
                // the timer.
                if (!result)
                {
                    log.InfoFormat("Login failed, clearing updated details.");
                    DisposeSSOConfig();
                }
                return result;

            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", "InitiateLogin");

            }
        }
        /// <summary>
        /// SSO has no password to check; signing in again reuses the saved tokens.
        /// </summary>
        public Task<bool> ProcessLogin()
        {
            return ProcessAutoLogin();
        }

        /// <summary>
        /// Clears the tokens and the timer, and reports success in every case.
        /// </summary>
        public bool LogOut()
        {
            log.InfoFormat("Logging out");
            DisposeSSOConfig();
            return true;
        }
        /// <summary>
        /// Succeeds only when both tokens already exist in GlobalData and ValidateAccessToken
        /// accepts or refreshes them; the outcome is also stored in GlobalData.HasLogin.
        /// </summary>
        public async Task<bool> ProcessAutoLogin()
        {
            try
            {
                log.DebugFormat("Entering Procedure : {0}", "ProcessAutoLogin");

                bool result = false;

                log.Info("Auto login process started");
                if (string.IsNullOrEmpty(GlobalData.AccessToken))
                {
                    log.InfoFormat("Access token had no value");
                    return false;
                }
                if (string.IsNullOrEmpty(GlobalData.RefreshToken))
                {
                    log.InfoFormat("Refresh token has no value");
                    return false;
                }

                log.Info("Access and refresh tokens has values. Validating the tokens");

                result = await ValidateAccessToken();

                GlobalData.HasLogin = result;

                return result;
            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", "ProcessAutoLogin");
            }
        }
        /// <summary>
        /// Refreshes a token that has expired or has at most AccessTokenThreshold seconds left;
        /// otherwise it keeps the token and schedules a refresh 30 seconds before expiry.
        /// </summary>
        public async Task<bool> ValidateAccessToken(bool showExpiryPopup = true)
        {
            try
            {
                log.DebugFormat("Entering Procedure : {0}", "ValidateAccessToken");

                log.InfoFormat("Validating the access token");

                DateTimeOffset tokenExpiryTime = GlobalData.AccessTokenExpiresAt;

                bool result = false;

                if (tokenExpiryTime < DateTimeOffset.Now)
                {
                    log.InfoFormat("Access token expired, attempting to obtain new token");
                    result = await GetNewAccessToken(showExpiryPopup);
                }
                else
                {
                    log.InfoFormat("Access token is valid. Expiry is set to {0}", tokenExpiryTime);

                    if (refreshTokenTimer == null)
                    {
                        refreshTokenTimer = new System.Timers.Timer();
                    }
                    TimeSpan remainingTime = tokenExpiryTime - DateTimeOffset.Now;
                    // For example, with 600 seconds left and a threshold of 120, the timer is set
                    // to 600000 - 30000 = 570000 ms; with 100 seconds left the token is refreshed
                    // immediately instead.
                    if (remainingTime.TotalSeconds > ConfigSettings.AccessTokenThreshold)
                    {
                        log.InfoFormat("Access token is valid.");

                        refreshTokenTimer.Interval = (remainingTime.TotalSeconds * 1000) - (30 * 1000);
                        // Removing the handler before adding it keeps exactly one handler
                        // attached, however often this runs.
                        refreshTokenTimer.Elapsed -= AccessTokenTimer_Elapsed;
                        refreshTokenTimer.Elapsed += AccessTokenTimer_Elapsed;
                        refreshTokenTimer.AutoReset = true;
                        refreshTokenTimer.Enabled = true;
                        result = true;
                    }
                    else
                    {
                        log.InfoFormat("Attempting to obtain new access token as its validity expires soon");
                        result = await GetNewAccessToken(showExpiryPopup);
                    }

                }
                return result;
            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", "ValidateAccessToken");
            }
        }
        /// <summary>
        /// Leaves AccessTokenExpiresAt, the user name and the customer id in place; the nulled
        /// timer is recreated by the next scheduling call.
        /// </summary>
        private void DisposeSSOConfig()
        {
            try
            {
                log.DebugFormat("Entering Procedure : {0}", "DisposeSSOConfig");

                log.InfoFormat("Clearing login informations.");

                GlobalData.AccessToken = string.Empty;
                GlobalData.RefreshToken = string.Empty;
                GlobalData.AccessTokenExpiresIn = 0;

                if (refreshTokenTimer != null)
                {
                    refreshTokenTimer.Elapsed -= AccessTokenTimer_Elapsed;
                    refreshTokenTimer.Enabled = false;
                    refreshTokenTimer = null;
                }
            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", "DisposeSSOConfig");
            }
        }
        /// <summary>
        /// Reads only two claim types and ignores the rest; if a claim type appears twice, the
        /// later value overwrites the earlier one.
        /// </summary>
        private void PopulateUserClaims(ClaimsPrincipal User)
        {
            try
            {
                log.DebugFormat("Entering Procedure : {0}", "PopulateFederatedUser");

                log.InfoFormat("Getting user informations from claims.");

                foreach (Claim item in User.Claims)
                {
                    switch (item.Type)
                    {
                        case "ctServiceUserId":
                            Username = item.Value;
                            break;
                        case "ctOwnerCustomerId":
                            // Convert.ToInt32 throws FormatException or OverflowException for a
                            // non-numeric or out-of-range value, and that exception propagates out
                            // of InitiateLogin.
                            CustomerId = Convert.ToInt32(item.Value);
                            break;
                    }
                }
                log.InfoFormat("User informations retrieved successfully.");
            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", "PopulateFederatedUser");
            }
        }
        /// <summary>
        /// Returns false without touching GlobalData when ExpiresIn is zero or negative or when
        /// either stored token is empty.
        /// </summary>
        private bool SetTokenAndInitiateTimer(IdentityModel.Client.TokenResponse tokenResponse)
        {
            try
            {
                log.DebugFormat("Entering Procedure : {0}", "SetTokenAndInitiateTimer");

                log.InfoFormat("Updating user informations from token response.");

                if (tokenResponse.ExpiresIn > 0)
                {

                    // These checks use the fields set by the caller, so callers must assign
                    // accessToken and refreshToken before calling.
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        log.DebugFormat("AccessToken returns null value");
                        return false;
                    }

                    if (string.IsNullOrEmpty(refreshToken))
                    {
                        log.DebugFormat("RefreshToken returns null value");
                        return false;
                    }

                    GlobalData.AccessToken = tokenResponse.AccessToken;
                    GlobalData.RefreshToken = tokenResponse.RefreshToken;
                    GlobalData.AccessTokenExpiresIn = tokenResponse.ExpiresIn;

                    // The absolute expiry lets ValidateAccessToken compare it against the clock
                    // later; ExpiresIn 3600 gives now plus one hour.
                    GlobalData.AccessTokenExpiresAt = DateTimeOffset.Now.AddSeconds(tokenResponse.ExpiresIn);

                    if (refreshTokenTimer == null)
                    {
                        refreshTokenTimer = new System.Timers.Timer();
                    }

                    // Fires 30 seconds before expiry, so ExpiresIn 3600 gives 3600000 - 30000 =
                    // 3570000 ms. With AutoReset set, it keeps firing at that interval until a
                    // refresh sets a new one.
                    refreshTokenTimer.Interval = (tokenResponse.ExpiresIn * 1000) - (30 * 1000);
                    refreshTokenTimer.Elapsed -= AccessTokenTimer_Elapsed;
                    refreshTokenTimer.Elapsed += AccessTokenTimer_Elapsed;
                    refreshTokenTimer.AutoReset = true;
                    refreshTokenTimer.Enabled = true;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", "SetTokenAndInitiateTimer");
            }
        }
        /// <summary>
        /// Runs on a timer thread and blocks it until the refresh finishes; it uses the overload
        /// that never shows the expiry warning.
        /// </summary>
        private void AccessTokenTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Renews the token before it expires; a successful renewal sets the next interval.
            GetNewAccessToken().GetAwaiter().GetResult();
        }
        /// <summary>
        /// Exchanges GlobalData.RefreshToken for new tokens, sending only the client id. On success
        /// it updates both stored tokens and reschedules the timer through
        /// SetTokenAndInitiateTimer.
        /// </summary>
        private async Task<bool> GetNewAccessToken(bool showExpiryPopup)
        {
            try
            {
                log.DebugFormat("Entering Procedure : {0}", "GetNewAccessToken");


                log.Info("Attempting to obtain new access token");

                System.Net.Http.HttpClientHandler handler = new HttpClientHandler();
                System.Net.Http.HttpClient client = new System.Net.Http.HttpClient
                {
                    BaseAddress = new Uri(ConfigSettings.TokenBaseAddress)
                };

                TokenClientOptions tokenClientOptions = new TokenClientOptions
                {
                    ClientId = ConfigSettings.ClientId,
                };
                TokenClient tokenClient = new TokenClient(client, tokenClientOptions);

                log.Info("Requesting for new refresh token");

                // The request is waited on synchronously, and the client is disposed before the
                // response is examined.
                var response = tokenClient.RequestRefreshTokenAsync(GlobalData.RefreshToken).GetAwaiter().GetResult();
                client.Dispose();
                handler.Dispose();

                if (!response.IsError)
                {
                    log.Info("New access token obtained");
                    this.accessToken = response.AccessToken;
                    this.refreshToken = response.RefreshToken;
                    return SetTokenAndInitiateTimer(response);
                }
                else if (response.ErrorType == ResponseErrorType.Exception)
                {
                    log.Info("Error while getting new access token.");
                    // Rethrowing inside the try sends the transport exception through the catch
                    // blocks below, so a refused connection becomes P2FLoginException with code
                    // -2.
                    throw response.Exception;
                }
                else
                {
                    log.ErrorFormat("Error while getting new access token. HTTP status code is {0}", response.HttpStatusCode);

                    // Error responses from the token endpoint show the expiry warning on the UI
                    // dispatcher when requested, then return false.
                    if (showExpiryPopup)
                    {
                        await System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Messages.ShowWarningMessage("Login session has expired", false);
                        }));
                    }

                    return false;
                }
            }
            catch (InvalidOperationException invalidOPException)
            {
                log.Error("Unexpected Error while validating token : ", invalidOPException);

                if (invalidOPException.InnerException is HttpRequestException httpRequestException && httpRequestException.InnerException is WebException webException &&
                    webException.Status == WebExceptionStatus.ConnectFailure)
                {
                    throw new P2FLoginException(-2, invalidOPException.Message, invalidOPException);
                }
                else
                {
                    throw;
                }
            }
            catch (HttpRequestException httpRequestException)
            {
                log.Error("Unexpected Error while validating token : ", httpRequestException);

                // Applies the same ConnectFailure mapping as above, for an HttpRequestException
                // that is not wrapped in another exception.
                if (httpRequestException.InnerException is WebException webException &&
                    webException.Status == WebExceptionStatus.ConnectFailure)
                {
                    throw new P2FLoginException(-2, httpRequestException.Message, httpRequestException);
                }
                else
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                log.Error("Unexpected Error while validating token : ", ex);
                throw;
            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", "GetNewAccessToken");
            }
        }
        /// <summary>
        /// Parameterless overload used by the timer handler; it always passes false, so no expiry
        /// warning is shown.
        /// </summary>
        public async Task<bool> GetNewAccessToken()
        {
            try
            {
                log.DebugFormat("Entering Procedure : {0}", "GetNewAccessToken");
                return await GetNewAccessToken(false);
            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", "GetNewAccessToken");
            }
        }
    }
}
