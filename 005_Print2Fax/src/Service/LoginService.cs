/*
 * Handles sign-in, session restore from local account files, logout and token refresh, passing the
 * network work to one of two login implementations held in _loginService. Which implementation is
 * used follows GlobalData.IsSSOLogin, and several methods swap in an SSO one. After a successful
 * login the public methods call UpdateLoggedInDetails, which sets GlobalData.HasLogin, saves
 * credentials and loads cover pages, sender info, user settings and address books. State is shared
 * through the static GlobalData, ConfigSettings and P2FDataAccessService members, so call order
 * matters: account file paths are computed from GlobalData.UserName, and a path stored by a failed
 * attempt is used up by the next auto-login or manual login. Failures are logged and shown as
 * message boxes, and GetErrorMessage turns error codes into the text shown.
 */
namespace Print2Fax.Service
{
    using log4net;
    using Print2Fax.Interface;
    using P2FDataAccess;
    using P2FModels;
    using Prism.Events;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Forms;
    using Utility = P2FModels.Utils;

    /// <summary>
    /// The LoginSystem Service
    /// </summary>
    public class LoginService
    {
        #region Fields

        /// <summary>
        /// Logging system
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(LoginService));

        /// <summary>
        /// Format string for the DebugFormat call at the start of each method; {0} is filled with
        /// the method name.
        /// </summary>
        private const string EnterProcedureMessage = "Entering Procedure : {0}";

        /// <summary>
        /// Paired with EnterProcedureMessage and written from each finally block, so it is logged
        /// whether the method returns or throws.
        /// </summary>
        private const string ExitProcedureMessage = "Exiting Procedure : {0}";

        /// <summary>
        /// Key passed to Cryptography.Decrypt when CheckExistingLogin reads the stored access
        /// token, refresh token and password from an account file.
        /// </summary>
        private const string CredentialSalt = "<encryption-key>";

        /// <summary>
        /// Error code that GetErrorMessage maps to the expired-token message. Its case is matched
        /// before the default branch, so no connectivity check runs for it.
        /// </summary>
        private const int TokenExpiredCode = -10223;

        /// <summary>
        /// Error code that GetErrorMessage maps to the token-not-yet-valid message, also matched
        /// ahead of the default branch.
        /// </summary>
        private const int TokenNotValidCode = -10222;

        /// <summary>
        /// Active login implementation. It is set by CreateLoginService and replaced by an SSO
        /// instance in LoginOnLoad, ProcessLogOut and UpdateLogin. Every public login call uses
        /// whichever instance is stored here when it runs.
        /// </summary>
        private Print2Fax.Interface.ILoginService _loginService;

        #endregion

        #region Constructor

        /// <summary>
        /// Intialize the new instance of <see cref="LoginService"/> class
        /// </summary>
        public LoginService(IEventAggregator eventAggregator)
        {
            // The implementation is chosen from GlobalData.IsSSOLogin as it stands at this moment,
            // so that flag must already be set when the service is constructed.
            CreateLoginService(eventAggregator);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initiates the login
        /// </summary>
        public async Task<bool> InitiateLogin(ILoginViewModel viewModel, bool rememberCredentials)
        {
            // Returns the implementation's success flag. A P2FLoginException shows a code-specific
            // message and any other exception shows a generic one; both paths return false instead
            // of rethrowing.
            try
            {
                log.DebugFormat(EnterProcedureMessage, "InitiateLogin");
                log.InfoFormat("Initiating the login process...");
                // The busy indicator is shown only in SSO mode here, and the finally block clears
                // it under the same condition.
                if (GlobalData.IsSSOLogin)
                {
                    viewModel.EnableBusyIndicator = true;
                    viewModel.BusyContent = "Please Wait";
                }

                var success = await _loginService.InitiateLogin(viewModel);

                // Post-login bookkeeping happens here only in SSO mode. In generic mode this
                // method just returns the implementation's result and does not call
                // UpdateLoggedInDetails.
                if (GlobalData.IsSSOLogin && success)
                {
                    log.InfoFormat("*** Log in sucessfull for the username {0} ***", GlobalData.UserName);
                    // Must be set before UpdateLoggedInDetails, which copies
                    // _loginService.RememberLogin into
                    // ConfigSettings.RememberCredentialsOnApplicationExit and saves credentials
                    // with that value.
                    _loginService.RememberLogin = rememberCredentials;
                    UpdateLoggedInDetails();
                    // After an SSO login, any username and password in the web service settings
                    // are blanked, so no password credential stays alongside the SSO session.
                    if (!string.IsNullOrEmpty(ConfigSettings.WebServiceUsername))
                    {
                        log.InfoFormat("Clearing the existing credentials");
                        ConfigSettings.WebServiceUsername = string.Empty;
                        ConfigSettings.WebServicePassword = string.Empty;
                    }
                }

                return success;
            }
            catch (P2FLoginException p2FLoginException)
            {
                // The indicator is cleared here for both modes, because the finally block only
                // clears it in SSO mode.
                viewModel.EnableBusyIndicator = false;
                log.Error("InitiateLogin - " + p2FLoginException);
                // ShowLoginError turns the exception's code into a message through
                // GetErrorMessage, using "Login Failed" as the fallback.
                ShowLoginError(p2FLoginException.ErrorCode);
                return false;
            }
            catch (Exception ex)
            {
                viewModel.EnableBusyIndicator = false;
                log.Error("InitiateLogin - " + ex);
                Messages.ShowErrorMessage("Login Error- Retry", false);
                return false;
            }
            finally
            {
                // Runs on success, failure and exception alike, so an SSO attempt always ends with
                // the default cursor and no busy indicator.
                if (GlobalData.IsSSOLogin)
                {
                    // hide the busy cursor indicator
                    Cursor.Current = Cursors.Default;
                    viewModel.EnableBusyIndicator = false;
                }

                log.DebugFormat(ExitProcedureMessage, "InitiateLogin");
            }
        }

        /// <summary>
        /// Login to application
        /// </summary>
        public async Task LoginOnLoad(ILoginViewModel viewModel)
        {
            // Startup entry point. It restores or performs a login, may switch to SSO mode, and
            // then, if login is required and still missing, prompts the user or shuts the
            // application down.
            try
            {
                log.DebugFormat(EnterProcedureMessage, "LoginOnLoad");
                log.InfoFormat(@"Initiating the process to login on application load.");

                // The indicator stays on through the restore below and is turned off before any
                // forced login prompt.
                viewModel.BusyContent = "Please Wait";
                viewModel.EnableBusyIndicator = true;

                // Command-line credentials are used only when ConfigSettings.FirstRun is also
                // true; on every other start, the account files are checked instead.
                if (ConfigSettings.IsCommandLineCredentialsPassed && ConfigSettings.FirstRun)
                {
                    log.InfoFormat(@"Initiating login process with command line credentials.");

                    // With the default argument, ProcessAutoLogin saves the command-line
                    // credentials before it attempts the login.
                    await ProcessAutoLogin();
                }
                else
                {
                    log.InfoFormat(@"Validating the existing logged in users.");
                    // Restores a session from the account files when one validates; otherwise
                    // GlobalData.HasLogin stays false.
                    await CheckExistingLogin();
                }

                // Incase of branded/portal builds, the existing logged in session is in generic login mode and the login mode requirements are 
                // SSO, so we are switching back to SSO here. We create a new instance of SSOLoginService to logout from the generic mode
                // partially and login in SSO mode completely
                if (!GlobalData.HasLogin && ConfigSettings.IsBranded && !GlobalData.IsSSOLogin)
                {
                    // Must happen before the forced-login block below, so that InitiateLogin there
                    // goes through the SSO implementation and its busy-indicator handling.
                    log.Info("Changing login service to SSO");
                    GlobalData.IsSSOLogin = true;
                    _loginService = new SSOLoginService(this);
                }

                // Lets the view re-read login state after the restore attempt, whether or not it
                // succeeded.
                viewModel.NotifyLoginProperties();
                viewModel.BusyContent = string.Empty;
                viewModel.EnableBusyIndicator = false;

                // Forced login applies only when the settings require it and neither auto-login
                // nor restore produced a session.
                if (ConfigSettings.EnableRequiresLogin && !GlobalData.HasLogin)
                {
                    log.Info("Enforcing the user to login");
                    await InitiateLogin(viewModel, ConfigSettings.RememberCredentialsOnApplicationExit);
                    // GlobalData.HasLogin is checked here instead of InitiateLogin's return value,
                    // so whatever the implementation and UpdateLoggedInDetails left in that flag
                    // decides between continuing and shutting down.
                    if (!GlobalData.HasLogin)
                    {
                        log.Info("User discarded the login request, shutting down application");
                        // The return stops any further view updates after the shutdown request.
                        System.Windows.Application.Current.Shutdown();
                        return;
                    }
                    else
                    {
                        log.Info("Logged in successfull.");
                        viewModel.NotifyLoginProperties();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the forced login path, is logged and shown,
                // and startup continues without a session.
                viewModel.EnableBusyIndicator = false;
                log.Error("LoginOnLoad - " + ex);
                Messages.ShowErrorMessage("Login Error- Retry", false);
            }
            finally
            {
                log.DebugFormat(ExitProcedureMessage, "LoginOnLoad");
            }
        }

        /// <summary>
        /// Validate ands save access token
        /// </summary>
        public async Task<bool> ValidateAndSaveAccessToken(ILoginViewModel viewModel)
        {
            // Has no catch block, so exceptions from validation propagate to the caller.
            // Credentials are saved only after a successful validation.
            try
            {
                log.DebugFormat(EnterProcedureMessage, "ValidateAndSaveAccessToken");
                log.InfoFormat(@"Validating access token.");

                // Passes true, whereas ValidateAccessToken below passes false to the same
                // implementation method.
                bool validate = await _loginService.ValidateAccessToken(true);
                if (validate)
                {
                    log.InfoFormat(@"Access token validated successfully.");
                    P2FDataAccessService.SaveCredentials(ConfigSettings.RememberCredentialsOnApplicationExit);
                }

                return validate;
            }
            finally
            {
                log.DebugFormat(ExitProcedureMessage, "ValidateAndSaveAccessToken");
            }
        }

        /// <summary>
        /// Validate the access token
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ValidateAccessToken()
        {
            // Exceptions propagate to the caller; CheckExistingLogin catches them around its own
            // call.
            try
            {
                log.DebugFormat(EnterProcedureMessage, "ValidateAccessToken");
                log.InfoFormat(@"Initiating the access token validation");
                return await _loginService.ValidateAccessToken(false);
            }
            finally
            {
                log.DebugFormat(ExitProcedureMessage, "ValidateAccessToken");
            }
        }

        /// <summary>
        /// Restores the session of the active user account stored in the local account files
        /// </summary>
        public async Task CheckExistingLogin()
        {
            // Scans the account files for the first active session and restores it into
            // GlobalData. It either runs a full auto-login or validates the stored token, then
            // loads the default cover page file.
            try
            {
                log.DebugFormat(EnterProcedureMessage, "CheckExistingLogin");

                // The folder path is built by string concatenation with a backslash separator
                // under the roaming application data folder.
                string accountFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\Print2Fax";
                log.InfoFormat(@"Validating existing login details from folder {0}", accountFilePath);
                // Creating the folder first keeps GetFiles below from throwing on a machine with
                // no saved accounts; an empty folder just yields no files.
                if (!System.IO.Directory.Exists(accountFilePath))
                {
                    log.InfoFormat(@"Folder does not exist, creating new folder.");
                    System.IO.Directory.CreateDirectory(accountFilePath);
                }

                // read the LocalXMl and set the last logged in user as default
                string[] fileList = System.IO.Directory.GetFiles(accountFilePath, @"Print2fax_*.xml");

                // Stays false when the token-restore branch runs, so a session restored from a
                // token is still saved after the loop.
                bool cameFromLogin = false;
                // Files are read in the order GetFiles returns them. The loop stops at the first
                // file whose first row is active and matches either branch. For example, if the
                // second of three files holds an active row with a username and token, the third
                // file is never read.
                for (int i = 0; i < fileList.Length; i++)
                {
                    string file = fileList[i];
                    log.InfoFormat(@"Validating the login defails from file {0}", file);
                    P2FModels.UserAccountDataSet.UserAccountDataTable userdata = LocalXMLService.ReadUserAccountDataSet(file);

                    // Only the first row of each file is examined; files with no rows, or whose
                    // first row has Session false, are skipped.
                    if (userdata.Rows.Count > 0)
                    {
                        log.Info(@"User accounts found");
                        if (userdata[0].Session)
                        {
                            log.Info(@"Active user account found");
                            // Missing or null token columns become empty strings, so the checks
                            // below treat them as absent.
                            string accessToken = Utility.ToString(userdata[0]["AccessToken"], string.Empty);
                            string refreshToken = Utility.ToString(userdata[0]["RefreshToken"], string.Empty);

                            // A stored username and password with a zero customer id is treated as
                            // a saved credential login, so the full auto-login runs instead of a
                            // token check. The caller marks cameFromLogin so the credentials are
                            // not saved a second time.
                            if (userdata[0].Username != null && userdata[0].Password != null && userdata[0].CustomerId == 0)
                            {
                                log.InfoFormat(@"Initiating the login process for the user {0}", userdata[0].Username);
                                // Passing true skips SaveCredentialsBeforeAutoLogin, because this
                                // login comes from an existing account file and not from new
                                // credentials.
                                await ProcessAutoLogin(true);
                                cameFromLogin = true;
                                break;
                            }
                            else if (userdata[0].Username != null && (userdata[0].Password != null || !string.IsNullOrEmpty(accessToken)))
                            {
                                log.InfoFormat(@"Updating login informations for the user {0}", userdata[0].Username);
                                // update the properties
                                GlobalData.UserName = userdata[0].Username;
                                // GlobalData is filled before the validation call below and
                                // cleared again if that validation fails.
                                GlobalData.CustomerID = userdata[0].CustomerId;
                                if (!string.IsNullOrEmpty(accessToken))
                                {
                                    // Decrypted only when a token is stored; otherwise the earlier
                                    // GlobalData token and expiry values are left unchanged.
                                    GlobalData.AccessToken = Cryptography.Decrypt(accessToken, CredentialSalt);
                                    GlobalData.AccessTokenExpiresIn = userdata[0].AccessTokenExpiresIn;
                                    GlobalData.AccessTokenExpiresAt = userdata[0].AccessTokenExpiresAt;
                                }

                                // SSO mode restores the refresh token, while generic mode restores
                                // the decrypted password instead.
                                if (GlobalData.IsSSOLogin)
                                {
                                    if (!string.IsNullOrEmpty(refreshToken))
                                    {
                                        GlobalData.RefreshToken = Cryptography.Decrypt(refreshToken, CredentialSalt);
                                    }
                                }
                                else
                                {
                                    GlobalData.Password = Cryptography.Decrypt(userdata[0].Password, CredentialSalt);
                                }

                                // Validation has its own try block, so a failure shows a message
                                // and falls through to the cleanup below. Without it, the outer
                                // catch would skip the cleanup and the cover page file read.
                                bool validateStatus = false;
                                try
                                {
                                    // validate the session of active user account
                                    validateStatus = await ValidateAccessToken();
                                }
                                catch (P2FLoginException p2FLoginException)
                                {
                                    log.Error("CheckExistingLogin - " + p2FLoginException);
                                    // Uses "Validation Failed" as the fallback text, where a login
                                    // attempt would use "Login Failed".
                                    Messages.ShowErrorMessage(GetErrorMessage(p2FLoginException.ErrorCode, "Validation Failed"), false);
                                }
                                catch (Exception ex)
                                {
                                    log.Error("CheckExistingLogin - " + ex);
                                    Messages.ShowErrorMessage("Validation Failed", false);
                                }

                                // If session validation is failed, then show the login box
                                if (!validateStatus)
                                {
                                    log.Info("Access token validation failed");
                                    // Must be computed before GlobalData.UserName is cleared,
                                    // because GetAccountFilePath is built from that name.
                                    // ProcessAutoLogin and ProcessLogin later use this path to end
                                    // the failed user's stored session.
                                    P2FDataAccessService.UnauthenticatedUserAccountFilePath = GlobalData.GetAccountFilePath(GlobalData.UserName);
                                    GlobalData.UserName = string.Empty;
                                    GlobalData.Password = string.Empty;
                                    GlobalData.CustomerID = 0;
                                    GlobalData.AccessToken = string.Empty;
                                    GlobalData.RefreshToken = string.Empty;
                                    GlobalData.AccessTokenExpiresIn = 0;
                                }
                                else
                                {
                                    log.InfoFormat(@"Access token validated successfully.");
                                    // HasLogin is set directly here instead of through
                                    // UpdateLoggedInDetails, so this path refreshes only the
                                    // defaults held in the account row, not the cover page list or
                                    // sender info.
                                    GlobalData.HasLogin = true;
                                    // Update the user settings
                                    UpdateUserSettings(userdata);

                                    // Set after validation so the access layer writes to the file
                                    // of the user who is now logged in.
                                    P2FDataAccessService.UserAccountFilePath = GlobalData.GetAccountFilePath(GlobalData.UserName);
                                    log.Info("Logged in successfully from local file for user: " + GlobalData.UserName);
                                }
                                // Breaks after either outcome, so a failed validation also stops
                                // the scan and no other account file is tried.
                                break;
                            }
                        }
                    }
                }

                // save the dummy user credentials in case of first run
                if (GlobalData.HasLogin && !cameFromLogin)
                {
                    // Only the token-restore path reaches this with cameFromLogin still false.
                    log.InfoFormat(@"Saving credetial informations");
                    P2FDataAccessService.SaveCredentials(ConfigSettings.RememberCredentialsOnApplicationExit);
                }

                // Runs whether or not a session was restored, so the default cover page data is
                // loaded in both cases.
                P2FDataAccessService.ReadDefaultUserCoverPageFile();
            }
            catch (Exception ex)
            {
                // Only logs. No message box is shown here, so LoginOnLoad continues to its
                // forced-login check.
                log.Error("CheckExistingLogin - " + ex);
            }
            finally
            {
                log.DebugFormat(ExitProcedureMessage, "CheckExistingLogin");
            }
        }

        /// <summary>
        /// Check for Silent Auto login
        /// </summary>
        public async Task<bool> ProcessAutoLogin(bool skipSaveBeforeAutoLogin = false)
        {
            // Performs a silent login through the implementation, records login details on
            // success, and manages UnauthenticatedUserAccountFilePath across attempts.
            try
            {
                log.DebugFormat(EnterProcedureMessage, "ProcessAutoLogin");
                log.InfoFormat(@"Initiating auto login process with existing credentials.");

                // Skipped when CheckExistingLogin starts this call, since that account file
                // already exists.
                if (!skipSaveBeforeAutoLogin)
                {
                    log.InfoFormat(@"Saving credential informations before initiating the login process.");
                    P2FDataAccessService.SaveCredentialsBeforeAutoLogin(ConfigSettings.WebServiceUsername, ConfigSettings.WebServicePassword);
                }

                // try to login towards webservice
                log.InfoFormat(@"Auto Login begins for the user {0}", ConfigSettings.WebServiceUsername);

                // On success, UpdateLoggedInDetails marks the session and saves credentials, which
                // is why CheckExistingLogin does not save again.
                bool success = await _loginService.ProcessAutoLogin();
                if (success)
                {
                    log.InfoFormat(@"*** Log in sucessfull for the username {0} ***", GlobalData.UserName);
                    UpdateLoggedInDetails();
                }

                // update to last session out the unauthenticated user logins to avoid logins errors in findme service
                if (!string.IsNullOrEmpty(P2FDataAccessService.UnauthenticatedUserAccountFilePath))
                {
                    // Runs on success and failure alike, before the failure branch below. A path
                    // stored by a previous failed attempt is therefore consumed here, while one
                    // stored by this attempt survives to the next call. For example, user A fails,
                    // then user B succeeds: A's file gets its session ended here and the path is
                    // cleared.
                    log.InfoFormat(@"Updating existing logged in sessions");
                    P2FDataAccessService.SessionOutUnauthenticatedUser();
                    P2FDataAccessService.UnauthenticatedUserAccountFilePath = string.Empty;
                }

                if (!success)
                {
                    log.InfoFormat(@"Updating user account file path for the user {0}", ConfigSettings.WebServiceUsername);
                    // The path is built from the web service username in the settings, not from
                    // GlobalData.UserName.
                    P2FDataAccessService.UnauthenticatedUserAccountFilePath = GlobalData.GetAccountFilePath(ConfigSettings.WebServiceUsername);
                }

                return success;
            }
            catch (P2FLoginException p2FLoginException)
            {
                // Shows a code-specific message and returns false; callers such as LoginOnLoad
                // carry on without a session.
                log.Error("ProcessAutoLogin - " + p2FLoginException);
                ShowLoginError(p2FLoginException.ErrorCode);
                return false;
            }
            catch (Exception ex)
            {
                log.Error("ProcessAutoLogin - " + ex);
                Messages.ShowErrorMessage("Login Error- Retry", false);
                return false;
            }
            finally
            {
                log.DebugFormat(ExitProcedureMessage, "ProcessAutoLogin");
            }
        }

        /// <summary>
        /// Create login service based on the isSSOLogin param
        /// </summary>
        /// <param name="eventAggregator"></param>
        public void CreateLoginService(IEventAggregator eventAggregator)
        {
            // The generic implementation receives the event aggregator and the SSO one does not;
            // both receive this instance. An exception is logged and swallowed, leaving the
            // previous _loginService value in place.
            try
            {
                log.DebugFormat(EnterProcedureMessage, "CreateLoginService");

                if (GlobalData.IsSSOLogin)
                {
                    log.Info("Creating SSO login service");
                    _loginService = new SSOLoginService(this);
                }
                else
                {
                    log.Info("Creating generic login service");
                    _loginService = new GenericLoginService(eventAggregator, this);
                }
            }
            catch (Exception ex)
            {
                log.Error("CreateLoginService - " + ex);
            }
            finally
            {
                log.DebugFormat(ExitProcedureMessage, "CreateLoginService");
            }
        }

        /// <summary>
        /// Logout from application
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ProcessLogOut(ILoginViewModel viewModel, bool updateLogin = true)
        {
            // Returns false when the implementation's LogOut returns false, and also when an
            // exception occurs. After a successful logout it resets login state and, if the
            // settings require it, prompts for a new login.
            try
            {
                log.DebugFormat(EnterProcedureMessage, "ProcessLogOut");
                log.InfoFormat(@"Initiating the process for logout");

                // Saves with remember set to false before the logout result is known, so this save
                // happens even when LogOut then fails.
                P2FDataAccessService.SaveCredentials(false);
                if (_loginService.LogOut())
                {
                    log.InfoFormat(@"*** Logged out sucessfull for the username {0} ***", GlobalData.UserName);
                    GlobalData.HasLogin = false;
                    GlobalData.IsFirstLogin = false;
                    // Resets the address book name to the configured default, so the next user
                    // does not inherit the previous user's choice.
                    GlobalData.DefaultAddressBookName = ConfigSettings.DefaultAddressBook;
                    P2FDataAccessService.ReadDefaultUserCoverPageFile();

                    // Set the logged out cover sheet as default one
                    if (GlobalData.DefaultUserCoverPage != null)
                    {
                        // The cover page read just above becomes the server-side cover page name
                        // for the logged-out state.
                        ConfigSettings.ServerSideCoverPageName = GlobalData.DefaultUserCoverPage.CoverPageName;
                    }

                    // In case the client changes the build after logout, change the login service as well
                    if (updateLogin && ConfigSettings.IsBranded && !GlobalData.IsSSOLogin)
                    {
                        // After the switch, the clearing check below always clears the stored
                        // username and password, because IsSSOLogin is now true.
                        log.Info("Changing login service to SSO");
                        GlobalData.IsSSOLogin = true;
                        _loginService = new SSOLoginService(this);
                    }

                    // With updateLogin false, the SSO switch above and the credential clearing
                    // below are both skipped, and only the logout itself and the state reset
                    // apply.
                    if (updateLogin)
                    {
                        // Incase the Login is not Checked, get rid of the stored webservice username and password from memory, so below auto will fail
                        if (!ConfigSettings.RememberCredentialsOnApplicationExit || GlobalData.IsSSOLogin)
                        {
                            log.InfoFormat(@"Clearing existing credentials");
                            ConfigSettings.WebServiceUsername = string.Empty;
                            ConfigSettings.WebServicePassword = string.Empty;
                        }
                    }

                    // Refreshes the view before any login prompt, so it shows the logged-out state
                    // first.
                    viewModel.NotifyLoginProperties();
                }
                else
                {
                    // An unsuccessful logout returns before the login prompt and leaves GlobalData
                    // unchanged.
                    return false;
                }

                // The prompt has its own try block, so an error during it reports "Login Error-
                // Retry" instead of the outer "Logout Error - Retry".
                try
                {
                    // Show the login UI if enable login
                    if (ConfigSettings.EnableRequiresLogin && System.Windows.Application.Current.MainWindow.IsLoaded)
                    {
                        log.Info("Enforcing the user to login");
                        await InitiateLogin(viewModel, ConfigSettings.RememberCredentialsOnApplicationExit);
                        if (!GlobalData.HasLogin)
                        {
                            log.InfoFormat(@"User discarded the login request, shutting down application");
                            // There is no return after the shutdown request, so the method still
                            // reaches return true.
                            System.Windows.Application.Current.Shutdown();
                        }
                        else
                        {
                            log.InfoFormat(@"Logged in successfully.");
                            viewModel.NotifyLoginProperties();
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error("ProcessLogOut - " + ex);
                    Messages.ShowErrorMessage("Login Error- Retry", false);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                log.Error("ProcessLogOut - " + ex);
                Messages.ShowErrorMessage("Logout Error - Retry", false);
                return false;
            }
            finally
            {
                log.DebugFormat(ExitProcedureMessage, "ProcessLogOut");
            }
        }

        /// <summary>
        /// Process User login from UI
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="rememberLogin"></param>
        /// <param name="viewModel"></param>
        /// <returns></returns>
        public async Task<bool> ProcessLogin(string userName, string password, bool rememberLogin, ILoginViewModel viewModel)
        {
            // Copies the entered credentials onto the implementation, clears IsAutoLogin, and runs
            // a login. On success it ends any failed user's stored session and records the login
            // details.
            try
            {
                log.DebugFormat(EnterProcedureMessage, "ProcessLogin");
                log.InfoFormat("Initiating the login process for the user {0}", userName);
                _loginService.Username = userName;
                _loginService.Password = password;
                _loginService.RememberLogin = rememberLogin;
                _loginService.IsAutoLogin = false;

                bool isNonActiveUserLoggedIn = await _loginService.ProcessLogin();

                // update to last session out the unauthenticated user logins to avoid logins errors in findme service
                if (isNonActiveUserLoggedIn && !string.IsNullOrEmpty(P2FDataAccessService.UnauthenticatedUserAccountFilePath))
                {
                    log.InfoFormat(@"Updating existing logged in sessions");
                    P2FDataAccessService.SessionOutUnauthenticatedUser();
                }

                if (isNonActiveUserLoggedIn)
                {
                    log.InfoFormat("*** Log in sucessfull for the username {0} ***", GlobalData.UserName);
                    UpdateLoggedInDetails();
                }
                return isNonActiveUserLoggedIn;
            }
            catch (P2FLoginException p2FLoginException)
            {
                // The busy indicator is cleared only on the exception paths; on a normal return it
                // is left as it was.
                viewModel.EnableBusyIndicator = false;
                log.Error("ProcessLogin - " + p2FLoginException);
                ShowLoginError(p2FLoginException.ErrorCode);
                return false;
            }
            catch (Exception ex)
            {
                viewModel.EnableBusyIndicator = false;
                log.Error("ProcessLogin - " + ex);
                Messages.ShowErrorMessage("Login Error- Retry", false);
                return false;
            }
            finally
            {
                log.DebugFormat(ExitProcedureMessage, "ProcessLogin");
            }
        }

        /// <summary>
        /// Update the user login
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="rememberCredentials"></param>
        /// <returns></returns>
        public async Task<bool> UpdateLogin(ILoginViewModel viewModel, bool rememberCredentials)
        {
            // Tries an SSO login on a new instance and adopts that instance only on success. On
            // failure, IsSSOLogin is set back to false and the previous implementation stays in
            // _loginService.
            try
            {
                log.DebugFormat(EnterProcedureMessage, "UpdateLogin");
                log.InfoFormat(@"Initiating the process to update the login");

                var ssoLogin = new SSOLoginService(this);
                // The mode flag is switched before the attempt and reverted in the failure branch
                // below.
                GlobalData.IsSSOLogin = true;
                ssoLogin.RememberLogin = rememberCredentials;

                var success = await ssoLogin.InitiateLogin(viewModel);

                if (success)
                {
                    log.InfoFormat("*** Log in sucessfull for the username {0} ***", GlobalData.UserName);
                    // Swapping before UpdateLoggedInDetails matters, because that method reads
                    // RememberLogin from _loginService, which is now the SSO instance carrying
                    // rememberCredentials.
                    _loginService = ssoLogin;
                    ConfigSettings.WebServiceUsername = string.Empty;
                    ConfigSettings.WebServicePassword = string.Empty;
                }
                else
                {
                    log.InfoFormat(@"Login failed");
                    GlobalData.IsSSOLogin = false;
                }

                if (success)
                {
                    UpdateLoggedInDetails();
                }

                // Reached after both success and failure; on an exception, the catch path returns
                // without resetting the cursor or indicator.
                Cursor.Current = Cursors.Default;
                viewModel.EnableBusyIndicator = false;

                return success;
            }
            catch (Exception ex)
            {
                log.Error("UpdateLogin - " + ex);
                Messages.ShowErrorMessage("Login Error- Retry", false);
                return false;
            }
            finally
            {
                log.DebugFormat(ExitProcedureMessage, "UpdateLogin");
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Sets UserAccountFilePath from GlobalData.UserName as a side effect, then reads that
        /// file. Settings are applied only when the table is non-null and has rows; otherwise
        /// nothing changes.
        /// </summary>
        private void UpdateUserSettings()
        {
            try
            {
                log.DebugFormat(EnterProcedureMessage, "UpdateUserSettings");
                log.InfoFormat(@"Updating user data and other details.");

                P2FDataAccessService.UserAccountFilePath = GlobalData.GetAccountFilePath(GlobalData.UserName);
                log.InfoFormat(@"Getting user settings from {0}", P2FDataAccessService.UserAccountFilePath);

                P2FModels.UserAccountDataSet.UserAccountDataTable dataTable = LocalXMLService.ReadUserAccountDataSet(P2FDataAccessService.UserAccountFilePath);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    log.InfoFormat(@"User settings found");
                    UpdateUserSettings(dataTable);
                }
            }
            finally
            {
                log.DebugFormat(ExitProcedureMessage, "UpdateUserSettings");
            }
        }

        /// <summary>
        /// Copies the first row's cover page, address book and server default cover values into
        /// GlobalData. Callers must pass a table with at least one row.
        /// </summary>
        private void UpdateUserSettings(P2FModels.UserAccountDataSet.UserAccountDataTable userData)
        {
            try
            {
                log.DebugFormat(EnterProcedureMessage, "UpdateUserSettings - UserData");
                log.InfoFormat(@"Updating user settings for the user {0}", GlobalData.UserName);

                // Builds a new CoverPage from the stored id and name instead of looking it up in
                // GlobalData.ListCoverPages.
                GlobalData.DefaultUserCoverPage = new CoverPage() { CoverPageId = userData[0].DefaultCoverSheet, CoverPageName = userData[0].DefaultCoverName };
                GlobalData.DefaultAddressBookName = userData[0].DefaultAddressBook;
                GlobalData.UserAccountDefault.ServerDefaultCoverPageName = userData[0].ServerDefaultCoverName;
                GlobalData.UserAccountDefault.ServerDefaultCoverPageID = userData[0].ServerDefaultCoverID;

                log.InfoFormat(@"User serttings updated successfully.");
            }
            finally
            {
                log.DebugFormat(ExitProcedureMessage, "UpdateUserSettings - UserData");
            }
        }

        /// <summary>
        /// Update logged in user information
        /// </summary>
        /// <returns></returns>
        private bool UpdateLoggedInDetails()
        {
            // The order of steps matters: HasLogin, the remember flag, a save, the cover page
            // list, sender info, user settings, then address books. Because HasLogin is set first,
            // an exception in a later step shows a message and returns false while the user still
            // counts as logged in.
            try
            {
                log.DebugFormat(EnterProcedureMessage, "UpdateLoggedInDetails");
                log.InfoFormat(@"Updating loggedin user details for the user {0}", GlobalData.UserName);

                GlobalData.HasLogin = true;

                // The remember setting comes from the implementation, so callers must set
                // _loginService.RememberLogin before calling this method.
                ConfigSettings.RememberCredentialsOnApplicationExit = _loginService.RememberLogin;
                P2FDataAccessService.SaveCredentials(ConfigSettings.RememberCredentialsOnApplicationExit);

                // Must come before UpdateSenderInfoToSettings, which searches this list for the
                // configured cover page name.
                GlobalData.ListCoverPages = P2FDataAccessService.ListCoverPages(ConfigSettings.ExcludeSystemCoverPages);

                UpdateSenderInfoToSettings();
                // Runs after the sender info update, so values from the account file are applied
                // last.
                UpdateUserSettings();

                // filter address book list
                GlobalData.ReloadAddressBookLists();

                log.InfoFormat(@"Updated loggedin user cover page details and other details for user : {0}", GlobalData.UserName);
                return true;
            }
            catch (Exception ex)
            {
                log.Error("UpdateLoggedInDetails - " + ex);
                Messages.ShowErrorMessage("Process Error - Retry", false);
                return false;
            }
            finally
            {
                log.DebugFormat(ExitProcedureMessage, "UpdateLoggedInDetails");
            }
        }

        /// <summary>
        /// Fills sender fields and the server-side cover page name from the account defaults when
        /// they are unset or stale.
        /// </summary>
        private void UpdateSenderInfoToSettings()
        {
            try
            {
                log.DebugFormat(EnterProcedureMessage, "UpdateSenderInfoToSettings");
                log.InfoFormat(@"Updating sender info settings");

                // The fields are all-or-nothing: defaults are copied only when all four are blank.
                // For example, if only SenderName is set, none of the four is changed.
                if (string.IsNullOrWhiteSpace(ConfigSettings.SenderCompany) &&
                    string.IsNullOrWhiteSpace(ConfigSettings.SenderFax) &&
                    string.IsNullOrWhiteSpace(ConfigSettings.SenderPhone) &&
                    string.IsNullOrWhiteSpace(ConfigSettings.SenderName))
                {
                    ConfigSettings.SenderCompany = GlobalData.UserAccountDefault.SenderCompany;
                    ConfigSettings.SenderFax = GlobalData.UserAccountDefault.SenderFax;
                    ConfigSettings.SenderPhone = GlobalData.UserAccountDefault.SenderPhone;
                    ConfigSettings.SenderName = GlobalData.UserAccountDefault.SenderName;
                }

                // A blank cover page name takes the server default. A name that is set but missing
                // from ListCoverPages also falls back to the server default in the branch below.
                if (string.IsNullOrWhiteSpace(ConfigSettings.ServerSideCoverPageName) && GlobalData.UserAccountDefault != null)
                {
                    log.InfoFormat(@"Updating server default cover page {0}", GlobalData.UserAccountDefault.ServerDefaultCoverPageName);
                    ConfigSettings.ServerSideCoverPageName = GlobalData.UserAccountDefault.ServerDefaultCoverPageName;
                }
                // If cover page returned by server defaults is not present in the user cover page lists, default it to user cover page
                else if (GlobalData.ListCoverPages.FirstOrDefault(c => c.CoverPageName == ConfigSettings.ServerSideCoverPageName) == null && GlobalData.UserAccountDefault != null)
                {
                    log.InfoFormat(@"Cover page in user settings {0} could not be found in cover page list returned, setting cover page to user default {1}",
                        ConfigSettings.ServerSideCoverPageName,
                        GlobalData.UserAccountDefault.ServerDefaultCoverPageName);
                    ConfigSettings.ServerSideCoverPageName = GlobalData.UserAccountDefault.ServerDefaultCoverPageName;
                }

                log.InfoFormat(@"Sender info settings updated successfully.");
            }
            finally
            {
                log.DebugFormat(ExitProcedureMessage, "UpdateSenderInfoToSettings");
            }
        }

        internal void EnsureLoginSettings()
        {
            // Handling commandline credentials and enable login feature
            if (ConfigSettings.DisableLogin && ConfigSettings.EnableRequiresLogin)
            {
                // Applies only when both flags are true and resolves the conflict from the command
                // line. If credentials were passed, the result is EnableRequiresLogin false and
                // DisableLogin true. If not, the result is EnableRequiresLogin true and
                // DisableLogin false.
                ConfigSettings.EnableRequiresLogin = !ConfigSettings.IsCommandLineCredentialsPassed;
                ConfigSettings.DisableLogin = ConfigSettings.IsCommandLineCredentialsPassed;

                // Disable SSO authentication mode if forced login is turned off
                if (GlobalData.IsSSOLogin && ConfigSettings.DisableLogin)
                {
                    // Can only happen when command-line credentials were passed, because only then
                    // is DisableLogin still true here.
                    GlobalData.IsSSOLogin = false;
                }
            }
        }

        /// <summary>
        /// Show Login Error
        /// </summary>
        /// <param name="errorCode"></param>
        internal void ShowLoginError(int errorCode)
        {
            // Uses "Login Failed" as the fallback when GetErrorMessage has no specific text for
            // the code.
            try
            {
                log.DebugFormat(EnterProcedureMessage, "ShowLoginError");
                log.InfoFormat(@"Showing the error message for the error code {0}", errorCode.ToString());
                Messages.ShowErrorMessage(GetErrorMessage(errorCode, "Login Failed"), false);
            }
            finally
            {
                log.DebugFormat(ExitProcedureMessage, "ShowLoginError");
            }
        }

        /// <summary>
        /// Get error message
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="defaultErrorMessage"></param>
        /// <returns></returns>
        internal string GetErrorMessage(int errorCode, string defaultErrorMessage)
        {
            // Maps HTTP status codes and the two token codes to fixed messages. Any other code
            // triggers a connectivity check first, then the -2 case, then the caller's default.
            // For example, 404 with a working connection returns defaultErrorMessage.
            try
            {
                log.DebugFormat(EnterProcedureMessage, "GetErrorMessages");
                log.InfoFormat(@"Getting error messages for error code {0} with default error message {1}", errorCode.ToString(), defaultErrorMessage);
                string message = string.Empty;

                switch (errorCode)
                {
                    // BadRequest, Unauthorized and InternalServerError (400, 401, 500) all produce
                    // the same credentials message.
                    case (int)System.Net.HttpStatusCode.BadRequest:
                    case (int)System.Net.HttpStatusCode.Unauthorized:
                    case (int)System.Net.HttpStatusCode.InternalServerError:
                        message = "Invalid credentials";
                        break;

                    // Codes 501, 502, 503, 504 and 505 produce the server error message without
                    // any connectivity check.
                    case (int)System.Net.HttpStatusCode.NotImplemented:
                    case (int)System.Net.HttpStatusCode.BadGateway:
                    case (int)System.Net.HttpStatusCode.ServiceUnavailable:
                    case (int)System.Net.HttpStatusCode.GatewayTimeout:
                    case (int)System.Net.HttpStatusCode.HttpVersionNotSupported:
                        message = "Server Error - Retry";
                        break;

                    case TokenExpiredCode:
                        message = "Login failed due to an expired authentication token. Please check your system clock as this is usually the cause for this error.";
                        break;

                    case TokenNotValidCode:
                        message = " Login failed due to authentication token not yet valid. Please check your system clock as this is usually the cause for this error.";
                        break;

                    default:
                        // Every unmatched code runs CheckForInternetConnection before anything
                        // else. So -2 while offline yields "Network is not available", not
                        // "Network Error - Retry".
                        if (!P2FDataAccessService.CheckForInternetConnection())
                        {
                            message = "Network is not available";
                        }
                        else if (errorCode == -2)
                        {
                            message = "Network Error - Retry";
                        }
                        else
                        {
                            message = defaultErrorMessage;
                        }
                        break;
                }

                log.InfoFormat(@"Error message is {0}", message);
                return message;
            }
            finally
            {
                log.DebugFormat(ExitProcedureMessage, "GetErrorMessages");
            }
        }

        /// <summary>
        /// Get a new access token for the logged in user
        /// </summary>
        /// <returns></returns>
        public async Task<bool> GetNewAccessToken()
        {
            // Returns false without calling the implementation when no user is logged in, and
            // saves credentials only after a successful refresh. Exceptions propagate to the
            // caller.
            try
            {
                log.DebugFormat(EnterProcedureMessage, "GetErrorMessages");
                log.InfoFormat(@"Initiating the process to get new access token.");

                if (!GlobalData.HasLogin)
                {
                    log.InfoFormat("User not logged in");
                    return false;
                }

                bool success = await _loginService.GetNewAccessToken();

                if (success)
                {
                    log.InfoFormat(@"New access token process completed successfully");
                    P2FDataAccessService.SaveCredentials(ConfigSettings.RememberCredentialsOnApplicationExit);
                }

                return success;
            }
            finally
            {
                log.DebugFormat(ExitProcedureMessage, "GetErrorMessages");
            }
        }
        #endregion
    }
}
