/*
 * Static service layer for the Print2Fax client, with every piece of state held in GlobalData and
 * in the two account-file path properties. It authenticates against the account-management web
 * service and caches the user's profile and cover-page defaults. It persists per-user and
 * logged-out settings to local XML files through LocalXMLService. It loads address-book folders
 * and contacts from Exchange, Office 365, an LDAP directory fallback and Outlook, and manages
 * local, imported and shared contact stores. Login must succeed before the calls that read
 * GlobalData.UserName, CustomerID or UserAccountFilePath. The Exchange and Office 365 contact
 * loaders need a provider created by an earlier folder or provider call.
 */
using DorroVo;
using P2FDataAccess.AccountManagement;
using P2FModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Microsoft.Win32;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Contact = P2FModels.Contact;
using TransportType = P2FModels.TransportType;

namespace P2FDataAccess
{
    /// <summary>
    /// API Service for Print2Fax Applications
    /// </summary>
    public static class P2FDataAccessService
    {
        /// <summary>
        /// One logger shared by every method. Most methods catch their own exceptions and log them
        /// here instead of rethrowing. GetUserAccount and ListCoverPages have no catch, so their
        /// failures reach the caller.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(P2FDataAccessService));

        /// <summary>
        /// Path of the current user's account XML file. Login, SaveCredentials, UpdateSession and
        /// SaveCredentialsBeforeAutoLogin each recompute it from a user name. SaveDefaultCoverSheet
        /// and SaveDefaultAddressBook only read it, so they write to whichever file the most recent
        /// of those calls selected.
        /// </summary>
        public static string UserAccountFilePath { set; get; }
        /// <summary>
        /// No method here assigns this path. A caller must set it before
        /// SessionOutUnauthenticatedUser runs, because that method reads the file at this path and
        /// has no fallback.
        /// </summary>
        public static string UnauthenticatedUserAccountFilePath { set; get; }

        /// <summary>
        /// Method to Login to the Print2Fax Account.
        /// This method handles logging using a username and password. 
        /// </summary>
        /// <param name="userName"> Login Address or Phone Number.</param>
        /// <param name="password"> Password.</param>
        public static bool Login(string userName, string password)
        {
            // The try covers the whole flow. The invalid-credentials branch returns false without
            // touching HasLogin, so a value left by an earlier session stays in place on that
            // path. Only the catch clears it.
            try
            {
                Authentication auth = new Authentication()
                {
                    Username = userName,
                    Password = password
                };

                // The request carries both user name and password. Later service calls instead
                // send only the user name through GetAuthentication, plus the stored access token.
                AuthenticateRequest request = new AuthenticateRequest();
                request.Authentication = auth;

                AuthenticateResponse response = new AuthenticateResponse();
                // The URL comes from ConfigSettings. No AccessToken is attached to this client,
                // unlike the clients built in GetUserAccount and ListCoverPages.
                AccountManagementWebservices accntWebServices = new AccountManagementWebservices
                {
                    Url = ConfigSettings.AccountManagementWebServiceUrl
                };
                response = accntWebServices.Authenticate(request);


                // Response.Success alone decides the outcome. The response's ID becomes the
                // CustomerID that GetUserAccount, ListCoverPages and SaveCredentials send or
                // persist later.
                if (response.Success)
                {
                    // These globals must be set before GetUserAccount runs below.
                    // GetAuthentication reads UserName, and the GetUserAccount request reads
                    // CustomerID. The plain password is kept in memory so that SaveCredentials can
                    // encrypt and store it when the user asks to be remembered.
                    GlobalData.UserName = userName;
                    GlobalData.Password = password;
                    GlobalData.CustomerID = response.ID;
                    GlobalData.HasLogin = true;
                    // The path is derived from the user name, and the file's existence alone
                    // decides IsFirstLogin. No file for this user on this machine means a first
                    // login. Login never writes this file itself; SaveCredentials does that later.
                    UserAccountFilePath = GlobalData.GetAccountFilePath(GlobalData.UserName);
                    if (File.Exists(UserAccountFilePath))
                    {
                        GlobalData.IsFirstLogin = false;
                    }
                    else
                    {
                        GlobalData.IsFirstLogin = true;
                    }
                    // The returned value is ignored. If the account details fail to load, login
                    // still succeeds. Any exception here is caught below, so login then returns
                    // false and HasLogin is cleared again.
                    GetUserAccount();

                    log.Info("Authentication successful for login " + userName);
                    return true;
                }
                else
                {
                    // A rejected login returns false without throwing and leaves all other
                    // GlobalData values unchanged.
                    log.Error("Invalid credentials");
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any exception from building the client, from the call, from reading the response
                // or from GetUserAccount ends up here. Only e.Message is logged, not the stack.
                log.Error("Unhandled error while attempting Authentication API: " + e.Message);
                GlobalData.HasLogin = false;
                return false;
            }
        }

        /// <summary>
        /// Method Call to Get User Account Information
        /// This method Retrieves the User's Account Information Server Default Cover Page Information
        /// </summary>
        public static bool GetUserAccount()
        {
            // There is no catch, so web-service and parsing exceptions propagate to the caller;
            // Login catches them. Only the finally's exit log always runs.
            try
            {
                log.DebugFormat("Entering Procedure : {0}", "GetUserAccount");
                // The Authentication block carries only the user name. The access token on the
                // client is the other credential sent with this request.
                Authentication authentication = GetAuthentication();

                //Call the GetUserAccount webservice
                var request = new GetUserAccountRequest() { Authentication = authentication, CustomerId = GlobalData.CustomerID };

                AccountManagementWebservices accountManagementWebservices = new AccountManagementWebservices();
                accountManagementWebservices.Url = ConfigSettings.AccountManagementWebServiceUrl;
                accountManagementWebservices.AccessToken = GlobalData.AccessToken;

                log.Info("Attempting to load the user account details");
                // The call is synchronous and blocks until the web service answers or throws.
                GetUserAccountResponse response = accountManagementWebservices.GetUserAccount(request);

                if (response.Success)
                {
                    // The five fields below are copied straight from nested objects. If
                    // UserAccount, OutboundDefaults, CoverPage or Contact is null, the dereference
                    // throws, and nothing past that point is assigned. Convert.ToString turns an
                    // Id of 42 into "42".
                    GlobalData.UserAccountDefault.ServerDefaultCoverPageID = Convert.ToString(response.UserAccount.OutboundDefaults.CoverPage.Id);
                    GlobalData.UserAccountDefault.ServerDefaultCoverPageName = response.UserAccount.OutboundDefaults.CoverPage.Name;
                    GlobalData.UserAccountDefault.SenderCompany = response.UserAccount.DepartmentName;
                    // String concatenation treats null parts as empty. First "Ann" and last "Lee"
                    // give "Ann Lee", while a null first name gives " Lee" with a leading space.
                    GlobalData.UserAccountDefault.SenderName = response.UserAccount.Contact.FirstName + " " + response.UserAccount.Contact.LastName;
                    GlobalData.UserAccountDefault.SenderFax = response.UserAccount.Contact.FaxPhone;
                    GlobalData.UserAccountDefault.SenderPhone = response.UserAccount.Contact.VoicePhone;

                    log.Info("User account details processed successfully");
                    return true;
                }
                else
                {
                    // On a failed response nothing in UserAccountDefault is changed, so values
                    // from an earlier successful call remain in place.
                    log.ErrorFormat("Unknow Error : Error code {0} and Message {1}", response.Code, response.Message);
                    return false;
                }
            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", "GetUserAccount");
            }
        }

        /// <summary>
        /// Method Call to Get Authentication Information
        /// </summary>
        public static Authentication GetAuthentication()
        {
            // A new object is built on each call, with only Username set from GlobalData. Password
            // is left unset, so callers rely on the access token they attach to the service
            // client.
            return new Authentication { Username = GlobalData.UserName };
        }

        /// <summary>
        /// Method Call to check local machine internet-Connection
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            // Connectivity is judged by opening a read stream to one fixed public site. The
            // response body is never read; getting the stream counts as connected. The call blocks
            // until the request completes or fails.
            try
            {
                // Both the client and the opened stream are disposed by the nested using blocks,
                // even though the method returns inside them.
                using (var client = new WebClient())
                using (client.OpenRead("https://www.google.com"))
                {
                    log.Info("Internet Connection is Available");
                    return true;
                };

            }
            catch
            {
                // The bare catch turns every failure into false, whether DNS, proxy, TLS or HTTP
                // error, so the cause is not logged.
                log.Error("No internet connection");
                return false;
            }
        }

        /// <summary>
        /// Method Call to Read Default User Account
        /// </summary>
        public static void ReadDefaultUserCoverPageFile()
        {
            try
            {
                log.DebugFormat("Entering Procedure : {0}", "ReadDefaultUserCoverPageFile");
                // The Print2Fax folder under the roaming application-data directory is created if
                // missing before the default file is read.
                string accountFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Print2Fax";
                if (!Directory.Exists(accountFolder))
                {
                    Directory.CreateDirectory(accountFolder);
                }

                // An empty user name selects the account file used when nobody is logged in.
                // SaveDefaultCoverSheet writes the default cover-page name to this same path.
                string defaultUserAccountFilePath = GlobalData.GetAccountFilePath(string.Empty);

                log.Info("Attempting to load the default cover page data from default local xml file");
                P2FModels.UserAccountDataSet.DefaultCoverPageDataTable coverPageDataTable = LocalXMLService.ReadDefaultCoverPageDataTable(defaultUserAccountFilePath);

                // Only the first row is used. With zero rows, GlobalData.DefaultUserCoverPage
                // keeps whatever value it had before.
                if (coverPageDataTable.Rows.Count > 0)
                {
                    // Only the name is carried over into the new CoverPage. Its id stays at the
                    // model's default because the default file stores no id (SaveDefaultCoverSheet
                    // writes only the name there).
                    GlobalData.DefaultUserCoverPage = new P2FModels.CoverPage() { CoverPageName = coverPageDataTable[0].DefaultCoverName };
                    log.Info("Reading default cover page for logout user");
                }

            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, so callers cannot tell a failed read from a
                // file with no rows.
                log.Error("Reading default cover page for logout user" + e.Message);
            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", "ReadDefaultUserCoverPageFile");
            }
        }


        /// <summary>
        /// Method Call to Save Login Credentials on Local xml File
        /// </summary>
        /// <param name="rememberLogin"> User Credentials will be saved locally if true.</param>
        /// 
        public static void SaveCredentials(bool rememberLogin)
        {
            try
            {
                log.DebugFormat("Entering Procedure : {0}", "SaveCredentials");
                // The path is recomputed from GlobalData.UserName and stored in the shared
                // property, repointing later SaveDefaultCoverSheet and SaveDefaultAddressBook
                // calls at this user's file.
                UserAccountFilePath = GlobalData.GetAccountFilePath(GlobalData.UserName);
                
                // This is a read-or-create pattern used by several methods here. When the read
                // yields null, a fresh table from CreateNewAccountData is used, and the following
                // null check covers creation also yielding null.
                P2FModels.UserAccountDataSet.UserAccountDataTable userAccountData = LocalXMLService.ReadUserAccountDataSet(UserAccountFilePath);
                if (userAccountData == null)
                {
                    userAccountData = LocalXMLService.CreateNewAccountData();
                }

                if (userAccountData != null)
                {
                    // AcceptChanges marks every row as unchanged before the edits below, so the
                    // edits are the only pending changes.
                    userAccountData.AcceptChanges();

                    //Set Password, Username and CustomerId of the logging user
                    P2FModels.UserAccountDataSet.UserAccountRow userAccountRow = userAccountData.FirstOrDefault();
                    // Only the first row is edited. If the table has no rows, nothing is changed
                    // and no file is written.
                    if (userAccountRow != null)
                    {
                        userAccountRow.Username = GlobalData.UserName;
                        userAccountRow.CustomerId = GlobalData.CustomerID;
                        // When remembering, SSO users get their refresh token stored encrypted and
                        // password users get their password stored encrypted. In both cases the
                        // access token is encrypted and stored along with its expiry values. The
                        // other credential field is left as it was in the file.
                        if (rememberLogin)
                        {
                            if (GlobalData.IsSSOLogin)
                            {
                                userAccountRow.RefreshToken = Cryptography.Encrypt(GlobalData.RefreshToken, "<encryption-key>");
                            }
                            else
                            {
                                userAccountRow.Password = Cryptography.Encrypt(GlobalData.Password, "<encryption-key>");
                            }
                            userAccountRow.AccessToken = Cryptography.Encrypt(GlobalData.AccessToken, "<encryption-key>");
                            userAccountRow.AccessTokenExpiresIn = GlobalData.AccessTokenExpiresIn;
                            userAccountRow.AccessTokenExpiresAt = GlobalData.AccessTokenExpiresAt;
                        }
                        else
                        {
                            // When not remembering, the credential matching the login type and the
                            // access token are blanked and AccessTokenExpiresIn is set to 0.
                            // AccessTokenExpiresAt is not reset, so its old value stays in the
                            // file.
                            if (GlobalData.IsSSOLogin)
                            {
                                userAccountRow.RefreshToken = string.Empty;
                            }
                            else
                            {
                                userAccountRow.Password = string.Empty;
                            }
                            userAccountRow.AccessToken = string.Empty;
                            userAccountRow.AccessTokenExpiresIn = 0;
                        }
                        // Session mirrors rememberLogin. UpdateSession,
                        // SessionOutUnauthenticatedUser and SaveCredentialsBeforeAutoLogin later
                        // change only this flag (the last also rewrites credentials).
                        userAccountRow.Session = rememberLogin;

                        //Set the Account  Data For the Login User
                        userAccountRow.ServerDefaultCoverID = GlobalData.UserAccountDefault.ServerDefaultCoverPageID;
                        userAccountRow.ServerDefaultCoverName = GlobalData.UserAccountDefault.ServerDefaultCoverPageName;

                        // The whole table is written back to the same path it was read from,
                        // creating the file for a first login.
                        LocalXMLService.WriteUserAccountDataSet(userAccountData, UserAccountFilePath);
                        log.Info("Account settings saved to local file for user: " + GlobalData.UserName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. The caller gets no indication that credentials were not
                // saved.
                log.Error("Save credentials in local file: " + ex.Message);
            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", "SaveCredentials");
            }
        }

        /// <summary>
        /// Method Call to Update the Session after User click cancle button.
        /// And Then Next time the application starts, We keep logged in with a 
        /// session based logins 
        /// </summary>
        /// <param name="rememberLogin"> User Credentials will be saved locally if true.</param>
        /// 
        public static void UpdateSession(string userName, bool rememberLogin)
        {
            try
            {
                log.DebugFormat("Entering Procedure : {0}", "UpdateSession");
                // The path comes from the userName argument rather than GlobalData. Because it is
                // stored in the shared property, later SaveDefaultCoverSheet and
                // SaveDefaultAddressBook calls write to this user's file.
                UserAccountFilePath = GlobalData.GetAccountFilePath(userName);

                log.InfoFormat("Updating the session value for the user {0}", userName);

                // Same read-or-create pattern as SaveCredentials. A newly created table is written
                // with only Session set and every other field at the defaults CreateNewAccountData
                // supplies.
                P2FModels.UserAccountDataSet.UserAccountDataTable userAccountData = LocalXMLService.ReadUserAccountDataSet(UserAccountFilePath);
                if (userAccountData == null)
                {
                    userAccountData = LocalXMLService.CreateNewAccountData();
                }

                if (userAccountData != null)
                {
                    userAccountData.AcceptChanges();

                    log.InfoFormat("Dataset found for the user {0}", userName);
                    //Set Password, Username and CustomerId of the logging user
                    P2FModels.UserAccountDataSet.UserAccountRow userAccountRow = userAccountData.FirstOrDefault();
                    if (userAccountRow != null)
                    {
                        log.InfoFormat("Updating the session value");

                        // Session is the only field touched. Username, credentials and cover-page
                        // data in the row are preserved.
                        userAccountRow.Session = rememberLogin;

                        LocalXMLService.WriteUserAccountDataSet(userAccountData, UserAccountFilePath);
                        log.InfoFormat("Session value updated for the user {0}", userName);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Save credentials in local file: " + ex.Message);
            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", "UpdateSession");
            }
        }

        /// <summary>
        /// Method Call to Session out the previously logged in user
        /// </summary>
        public static void SessionOutUnauthenticatedUser()
        {
            try
            {
                log.DebugFormat("Entering Procedure : {0}", "SessionOutUnauthenticatedUser");
                // This reads the file at UnauthenticatedUserAccountFilePath. Unlike the other
                // writers there is no create fallback, so a null read means nothing is changed.
                P2FModels.UserAccountDataSet.UserAccountDataTable userAccountData = LocalXMLService.ReadUserAccountDataSet(UnauthenticatedUserAccountFilePath);
                log.Info("Attempting to session out the previously logged in user");
                // The AcceptChanges, first-row, edit and write steps mirror the other account-file
                // writers.
                if (userAccountData != null)
                {
                    userAccountData.AcceptChanges();

                    //Set Session to false for the user that is logged in by some other application
                    P2FModels.UserAccountDataSet.UserAccountRow userAccountRow = userAccountData.FirstOrDefault();
                    if (userAccountRow != null)
                    {
                        log.InfoFormat("Updating the session value for the user {0}", userAccountRow.Username);

                        // Only Session is cleared. The stored credentials are kept, and the row's
                        // Username is read back for logging.
                        userAccountRow.Session = false;

                        LocalXMLService.WriteUserAccountDataSet(userAccountData, UnauthenticatedUserAccountFilePath);
                        log.Info("Account settings saved to local file for user: " + userAccountRow.Username);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Save credentials in local file: " + ex.Message);
            }finally
            {
                log.DebugFormat("Exiting Procedure : {0}", "SessionOutUnauthenticatedUser");
            }
        }

        /// <summary>
        /// Method Call to save password, username and session
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// 
        public static void SaveCredentialsBeforeAutoLogin(string username, string password)
        {
            try
            {
                log.DebugFormat("Entering Procedure : {0}", "SaveCredentialsBeforeAutoLogin");
                // The path comes from the username argument and replaces the shared
                // UserAccountFilePath.
                UserAccountFilePath = GlobalData.GetAccountFilePath(username);

                P2FModels.UserAccountDataSet.UserAccountDataTable userAccountDataTable = LocalXMLService.ReadUserAccountDataSet(UserAccountFilePath);
                if (userAccountDataTable == null)
                {
                    userAccountDataTable = LocalXMLService.CreateNewAccountData();
                }
                log.Info("Attempting to save credentials before the auto login");
                if (userAccountDataTable != null)
                {
                    userAccountDataTable.AcceptChanges();

                    P2FModels.UserAccountDataSet.UserAccountRow userAccountRow = userAccountDataTable.FirstOrDefault();
                    if (userAccountRow != null)
                    {
                        // User name, encrypted password and Session = true are written.
                        // CustomerId, tokens and cover-page fields keep their stored values.
                        userAccountRow.Username = username;
                        userAccountRow.Password = Cryptography.Encrypt(password, "<encryption-key>");
                        userAccountRow.Session = true;

                        LocalXMLService.WriteUserAccountDataSet(userAccountDataTable, UserAccountFilePath);
                        log.Info("Account settings saved to local file for user: " + username);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Save credentials in local file: " + ex.Message);
            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", "SaveCredentialsBeforeAutoLogin");
            }
        }

        /// <summary>
        /// Method Call to save default cover sheet
        /// </summary>
        /// <param name="defaultCoverPage"></param>
        /// 
        public static void SaveDefaultCoverSheet(P2FModels.CoverPage defaultCoverPage)
        {
            try
            {
                log.DebugFormat("Entering Procedure : {0}", "SaveCredentialsBeforeAutoLogin");
                // Two files are involved. The logged-in user's file is updated only when HasLogin
                // is true, while the logged-out default file below is updated in every case.
                if (GlobalData.HasLogin)
                {
                    // This uses UserAccountFilePath as last set by Login or one of the credential
                    // writers, not a path recomputed here.
                    P2FModels.UserAccountDataSet.UserAccountDataTable userAccountDataTable = LocalXMLService.ReadUserAccountDataSet(UserAccountFilePath);
                    log.Info("Attempting to save default cover sheet");
                    if (userAccountDataTable == null)
                    {
                        userAccountDataTable = LocalXMLService.CreateNewAccountData();
                    }
                    if (userAccountDataTable != null)
                    {
                        userAccountDataTable.AcceptChanges();
                        P2FModels.UserAccountDataSet.UserAccountRow userAccountRow = userAccountDataTable.FirstOrDefault();
                        if (userAccountRow != null)
                        {
                            // A null cover page clears the user's default by storing id 0 and an
                            // empty name. A page with id 7 named "Memo" stores 7 and "Memo".
                            userAccountRow.DefaultCoverSheet = defaultCoverPage == null ? 0 : defaultCoverPage.CoverPageId;
                            userAccountRow.DefaultCoverName = defaultCoverPage == null ? "" : defaultCoverPage.CoverPageName;
                            
                            LocalXMLService.WriteUserAccountDataSet(userAccountDataTable, UserAccountFilePath);
                        }
                    }
                }

                // Same default-file path that ReadDefaultUserCoverPageFile reads. An exception
                // while writing the user file above jumps to the catch and skips this update.
                string defaultUserAccountFilePath = GlobalData.GetAccountFilePath(string.Empty);
                P2FModels.UserAccountDataSet.DefaultCoverPageDataTable defaultCoverPageDataTable = LocalXMLService.ReadDefaultCoverPageDataTable(defaultUserAccountFilePath);
                if (defaultCoverPageDataTable == null)
                {
                    defaultCoverPageDataTable = LocalXMLService.CreateNewCoverPageDataTable();
                }
                if (defaultCoverPageDataTable != null)
                {
                    defaultCoverPageDataTable.AcceptChanges();
                    P2FModels.UserAccountDataSet.DefaultCoverPageRow defaultUserCoverPageRow = defaultCoverPageDataTable.FirstOrDefault();
                    if (defaultUserCoverPageRow != null)
                    {
                        // Only the name goes to the default file, matching
                        // ReadDefaultUserCoverPageFile, which builds its CoverPage from the name
                        // alone.
                        defaultUserCoverPageRow.DefaultCoverName = defaultCoverPage == null ? "" : defaultCoverPage.CoverPageName;
                        LocalXMLService.WriteUserAccountDataSet(defaultCoverPageDataTable, defaultUserAccountFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Save credentials in local file: " + ex.Message);
            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", "SaveCredentialsBeforeAutoLogin");
            }
        }


        /// <summary>
        /// Saves address book contacts for the exchange server
        /// </summary>
        /// <param name="email"></param>
        /// <param name="password"></param>
        /// <param name="dataTable"></param>
        public static Response SaveToExchangeAddressBookContacts(string email, string password,DataTable dataTable)
        {
            // Success starts false and is set true only after the row loop completes. An exception
            // leaves it false and puts its message in Message.
            Response response = new Response();
            response.Success = false;

            try
            {
                log.Info("Saving server address book contacts...");
                ExchangeContactProvider exchangeProvider = new ExchangeContactProvider(email, password);

                foreach (DataRow dr in dataTable.Rows)
                {
                    AddressBookConfig.ConvertContact(dr);
                    break;
                }

                log.Info("Server address book contacts saved");
                response.Success = true;
                return response;
            }
            catch (Exception ex)
            {
                response.Message = "Error in saving address book: " + ex.Message;
                log.Info(response.Message);
                log.Error("Exception Details:", ex);
                return response;
            }

        }

        /// <summary>
        /// Checks whether provider contains exchange service or not. To connect with server service is required. 
        /// </summary>
        public static bool HasExchangeProvider(string email)
        {
            // The stored EmailAddress is compared exactly and case-sensitively with the trimmed
            // argument. The stored value itself is not trimmed, and a blank argument always yields
            // false.
            if (GlobalData.ExchangeProvider != null && !string.IsNullOrWhiteSpace(email) && GlobalData.ExchangeProvider.EmailAddress == email.Trim())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks whether provider contains office365 service or not. To connect with server service is required. 
        /// </summary>
        public static bool HasOffice365Provider()
        {
            // Only the presence of a provider object is checked, not HasService. A provider whose
            // connection failed still counts.
            if (GlobalData.Office365Provider != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reloads exchange provider credentail if exists
        /// </summary>
        public static void ReloadExchangeProviderCredential(ref string email, ref string password)
        {
            // The ref arguments are overwritten only with non-blank stored values. Without a
            // provider, or with blank stored fields, the caller's values stay as they were.
            if (GlobalData.ExchangeProvider != null)
            {
                if (!string.IsNullOrWhiteSpace(GlobalData.ExchangeProvider.EmailAddress))
                {
                    email = GlobalData.ExchangeProvider.EmailAddress;
                }
                if (!string.IsNullOrWhiteSpace(GlobalData.ExchangeProvider.Password))
                {
                    password = GlobalData.ExchangeProvider.Password;
                }
            }
        }

        /// <summary>
        /// Connects with exchange service to create exchange provider.
        /// </summary>
        public static bool GetExchangeProvider(string email, string password)
        {
            try
            {
                // The global provider is replaced as soon as construction succeeds, even when
                // HasService then reports no connection. HasExchangeProvider therefore returns
                // true for that address afterwards. If the constructor throws, the previous
                // provider is kept and false is returned.
                GlobalData.ExchangeProvider = new ExchangeContactProvider(email, password);
                if (GlobalData.ExchangeProvider != null)
                {
                    return GlobalData.ExchangeProvider.HasService;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Connects with office365 service to create office365 provider.
        /// </summary>
        public static bool GetOffice365Provider(string clientId)
        {
            try
            {
                // Same pattern as GetExchangeProvider. The new provider is stored before
                // HasService is checked, and a constructor exception leaves the old provider in
                // place.
                GlobalData.Office365Provider = new Office365ContactProvider(clientId);
                if (GlobalData.Office365Provider != null)
                {
                    return GlobalData.Office365Provider.HasService;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Connects with office365 server service and 
        /// loads folders and store information in Global.Office365Provider.
        /// If connected then return true alse return false.
        /// </summary>
        public static Response LoadOffice365Folders(string clientId)
        {
            // The return can be null as well as a Response. It is null when the folder list is
            // null or an exception occurs, so callers must test for null before reading Success.
            List<AddressBookFolder> listofFolders = new List<AddressBookFolder>();
            Response response = new Response();
            response.Success = false;

            try
            {
                log.Info("Connecting to Office365 server...");
                // Each call replaces GlobalData.Office365Provider, and the new provider stays
                // stored even when the connection then fails.
                GlobalData.Office365Provider = new Office365ContactProvider(clientId);

                // Three outcomes: connected with folders, cancelled by the user, or not connected.
                // Only the first sets Success true.
                if (GlobalData.Office365Provider.HasService)
                {
                    listofFolders = GlobalData.Office365Provider.GetExchangeFolders();
                    if (listofFolders == null)
                    {
                        log.Warn("Unable to connect with server");
                        return null;
                    }
                    else
                    {
                        log.Info("Connected with server.");
                    }
                    log.Info("Loading server folders...");
                    response.Success = true;
                    // Folders are sorted by DisplayItem with the default culture-aware string
                    // comparison before being returned as Data.
                    response.Data = listofFolders.OrderBy(x => x.DisplayItem).ToList();
                    log.Info("Server folders loaded successfully");
                    return response;
                }
                // checks whether login is canceled by user or not
                else if (GlobalData.Office365Provider.IsCancelled)
                {
                    // Cancellation is reported with Success false and its own message, so the UI
                    // can tell it apart from a connection failure.
                    response.Message = "Login canceled by user.";
                    log.Warn("Login canceled by user.");
                    return response;
                }
                else
                {
                    // This branch covers every other case where HasService is false.
                    response.Message = "Not connected with server.";
                    log.Warn("Unable to connect with server");
                    return response;
                }
                

            }
            catch (Exception ex)
            {
                // Exceptions are logged only as a warning, and null is returned instead of a
                // Response.
                log.Warn(ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Connects with exchange service and 
        /// loads folders and store information in Global.ExchangeProvider.
        /// If connected then return true alse return false.
        /// </summary>
        public static Response LoadExchangeFolders(string email, string password)
        {
            List<AddressBookFolder> listofFolders = new List<AddressBookFolder>();
            // Error is filled by GlobalAddressProvider through its ref parameter in the directory
            // fallback below.
            string Error = "";
            Response response = new Response();
            response.Success = false;
            
            try
            {
                log.Info("Connecting to Exchange server...");
                // Exchange is tried first. Any exception from construction, from
                // GetExchangeFolders or from sorting moves to the LDAP directory fallback in the
                // catch. The global provider keeps whatever value the constructor managed to
                // assign.
                GlobalData.ExchangeProvider = new ExchangeContactProvider(email, password);
                listofFolders = GlobalData.ExchangeProvider.GetExchangeFolders();
                if (listofFolders == null)
                {
                    log.Warn("Unable to connect with server");
                }
                else
                {
                    log.Info("Connected with server.");
                }
                log.Info("Loading server folders...");
                response.Success = true;
                response.Data = listofFolders.OrderBy(x => x.DisplayItem).ToList();
                log.Info("Server folders loaded successfully");
                return response;
            }
            catch (Exception es)
            {
                // The fallback uses the same email and password against the directory. A nested
                // try makes a directory failure produce a failed Response instead of an exception.
                try
                {
                    log.Info("Connecting to LDAP server...");
                    // This fallback asks the directory for the "contact" type.
                    // LoadExchangeAddressBook's fallback asks for "user" when loading the actual
                    // members.
                    string contactType = "contact";
                    Address[] addresses = GlobalAddressProvider.GetGlobalAddressList(email, password, ref Error, contactType);
                    // A null address array is a connection failure. Data is cleared and the
                    // provider's Error text becomes the message.
                    if (addresses == null)
                    {
                        response.Message = Error;
                        response.Success = false;
                        response.Data = null;
                        log.Warn("Failed to connect with LDAP server...");
                        return response;
                    }
                    // A synthetic folder list is built for the UI. It holds one "Global Address
                    // List" entry and then one entry per address, categorized as a distribution
                    // list. LoadExchangeAddressBook's fallback maps "Global Address List" to a
                    // global list lookup and any other name to GetMembers.
                    List<AddressBookFolder> folders = new List<AddressBookFolder>();
                    //Get Contacts " Global Address List"
                    AddressBookFolder ItemFolder = new AddressBookFolder()
                    {
                        DisplayItem = "Global Address List",
                        FolderCategories = "Global Address List"
                    };
                    folders.Add(ItemFolder);

                    // Addresses with a null DisplayName are skipped. Display names "Sales", null
                    // and "Support" give three folders: the global list, Sales and Support.
                    foreach (Address add in addresses)
                    {
                        //Get Contacts
                        if (add.DisplayName != null)
                        {
                            AddressBookFolder folder = new AddressBookFolder()
                            {
                                DisplayItem = add.DisplayName,
                                FolderCategories = "All Distributions Lists"
                            };
                            folders.Add(folder);
                        }
                    }

                    log.Info("Contacts loaded from LDAP server");
                    // A non-blank Error makes the result a failure even when addresses were
                    // returned, and the built folder list is discarded.
                    if (!string.IsNullOrWhiteSpace(Error))
                    {
                        response.Success = false;
                        response.Message = "Contacts not found in Active Directory";
                        log.Info(Error);
                        return response;
                    }
                    else
                    {
                        // On success Data holds the unsorted directory folder list, in the order
                        // the directory returned it after the global-list entry.
                        response.Success = true;
                        response.Data = folders;
                        contactType = "";

                    }

                }
                catch (Exception e)
                {
                    // Only this inner exception's message is reported. The original Exchange
                    // exception is neither logged nor returned.
                    response.Message = "Unable to connect with server: " + e.Message.ToString();
                    log.Error(response.Message);
                    response.Success = false;
                }
                // Both the inner success and failure paths return the same Response object here.
                return response;

            }

        }

        /// <summary>
        /// Returns the contacts of one Exchange folder, falling back to a directory lookup when the
        /// provider throws. The checks run in order. A folder name of "Global Address List" or
        /// "Contacts" wins first; then category "Private Contact Folder"; then a non-empty category
        /// that differs from the folder name; then a category equal to the folder name; and
        /// everything else goes to GetAllContacts. Folder "Team" with category "Private Contact
        /// Folder" reads private contacts of "Team".
        /// </summary>
        public static Response LoadExchangeAddressBook(string email, string password, string exchangeSelectedFolder, string folderCategories)
        {
            string Error = "";
            Response response = new Response();
            response.Success = false;
            // A provider from LoadExchangeFolders or GetExchangeProvider is required. Without one
            // the method returns before trying the provider or the directory fallback, even for
            // folders that came from the directory.
            if (GlobalData.ExchangeProvider == null)
            {
                response.Message = "Server provider not found due to not connected";
                log.Warn(response.Message);
                return response;
            }

            // Every branch maps the provider's contacts to the app's Contact model with ID, Name,
            // Company and Fax, and only Success and Data differ by branch.
            try
            {
                List<Contact> listItems = new List<Contact>();
                // Used only in the global-list branch to keep the first contact seen for each
                // address.
                System.Collections.SortedList slCheckDuplicate = new System.Collections.SortedList();
                // Folder names are compared exactly and case-sensitively, so a folder called
                // "contacts" does not reach the Contacts branch.
                if (exchangeSelectedFolder == "Global Address List")
                {
                    //Get Contacts " Global Address List"
                    log.Info("Loading Server Global Address List contacts ...");
                    foreach (DorroVo.Contact contact in GlobalData.ExchangeProvider.GetContacts())
                    {
                        if (!slCheckDuplicate.Contains(contact.Address))
                        {
                            listItems.Add(new Contact()
                            {
                                ID = contact.ID,
                                Name = contact.Name,
                                Company = contact.Company,
                                Faxnumber = contact.Fax
                            });
                            if (slCheckDuplicate[contact.Address] == null)
                            {
                                slCheckDuplicate.Add(contact.Address, contact.Name);
                            }
                        }

                    }
                    response.Data = listItems;
                    response.Success = true;
                    log.Info("Global Address List contacts loaded from server");
                }
                else if (exchangeSelectedFolder == "Contacts")
                {
                    // Contacts are loaded from GetContactDetails without duplicate filtering.
                    log.Info("Server Global Address List loaded");
                    foreach (DorroVo.Contact contact in GlobalData.ExchangeProvider.GetContactDetails())
                    {
                        listItems.Add(new Contact()
                        {
                            ID = contact.ID,
                            Name = contact.Name,
                            Company = contact.Company,
                            Faxnumber = contact.Fax
                        });
                    }
                    response.Data = listItems;
                    response.Success = true;
                    log.Info("Contacts loaded from server ");
                }
                else if (folderCategories == "Private Contact Folder")
                {
                    // The selected folder name, not the category, is passed to GetPrivateContacts
                    // here.
                    log.Info("Server Global Address List loaded");
                    foreach (DorroVo.Contact contact in GlobalData.ExchangeProvider.GetPrivateContacts(exchangeSelectedFolder))
                    {
                        listItems.Add(new Contact()
                        {
                            ID = contact.ID,
                            Name = contact.Name,
                            Company = contact.Company,
                            Faxnumber = contact.Fax
                        });
                    }
                    response.Data = listItems;
                    response.Success = true;
                    log.Info("Contacts loaded from server ");
                }
                else if (folderCategories != "" && folderCategories != exchangeSelectedFolder)
                {

                    // The category, not the selected folder name, is what
                    // GetPublicDistributionList receives.
                    foreach (DorroVo.Contact contact in GlobalData.ExchangeProvider.GetPublicDistributionList(folderCategories))
                    {
                        listItems.Add(new Contact()
                        {
                            ID = contact.ID,
                            Name = contact.Name,
                            Company = contact.Company,
                            Faxnumber = contact.Fax
                        });
                    }
                    response.Data = listItems;
                    response.Success = true;
                }
                else if (folderCategories == exchangeSelectedFolder)
                {

                    // Reached only when the category equals the folder name. Category "Support"
                    // with folder "Support" reads private contacts of "Support".
                    foreach (DorroVo.Contact contact in GlobalData.ExchangeProvider.GetPrivateContacts(folderCategories))
                    {
                        listItems.Add(new Contact()
                        {
                            ID = contact.ID,
                            Name = contact.Name,
                            Company = contact.Company,
                            Faxnumber = contact.Fax
                        });
                    }
                    response.Data = listItems;
                    response.Success = true;

                }

                else
                {
                    // Reached with an empty category and a non-empty folder name, for example
                    // folder "Archive" with category "".
                    foreach (DorroVo.Contact contact in GlobalData.ExchangeProvider.GetAllContacts(exchangeSelectedFolder))
                    {
                        listItems.Add(new Contact()
                        {
                            ID = contact.ID,
                            Name = contact.Name,
                            Company = contact.Company,
                            Faxnumber = contact.Fax
                        });
                    }

                    response.Data = listItems;
                    response.Success = true;
                }
                // An empty result still counts as success. Only Message tells the caller that
                // nothing was found.
                if (listItems.Count == 0)
                {
                    response.Message = "Contacts not found";
                    response.Success = true;
                    log.Info(response.Message);
                };
                return response;
            }
            catch
            {

                // Any exception from the provider falls through to the directory lookup with the
                // caller's email and password.
                try
                {
                    //Connecting to Active Directory
                    string contactType = "user";
                    // The directory path supports only two cases: the global list, or members of
                    // the named group, the same names LoadExchangeFolders' fallback produced.
                    List<Contact> listItems = new List<Contact>();
                    // The Error filled by GetGlobalAddressList is not checked in this branch, so
                    // contacts are returned whatever text it holds.
                    if (exchangeSelectedFolder == "Global Address List")
                    {
                        //Get Contacts " Global Address List"

                        log.Info("Loading contacts from LDAP Server...");
                        foreach (Address address in GlobalAddressProvider.GetGlobalAddressList(email, password, ref Error, contactType))
                        {
                            listItems.Add(new Contact()
                            {
                                ID = address.ID,
                                Name = address.DisplayName,
                                Company = address.Company,
                                Faxnumber = address.FaxNumber
                            });
                        }
                        response.Success = true;
                        response.Data = listItems;
                        log.Info("Connected to Active Directory server and contacts are loaded");

                    }
                    else
                    {

                        log.Info("Loading contacts from LDAP Server...");
                        // Any name other than "Global Address List" is treated as a directory
                        // group whose members are read by name.
                        foreach (Address address in GlobalAddressProvider.GetMembers(exchangeSelectedFolder))
                        {
                            listItems.Add(new Contact()
                            {
                                ID = address.ID,
                                Name = address.DisplayName,
                                Company = address.Company,
                                Faxnumber = address.FaxNumber
                            });
                        }
                        response.Success = true;
                        response.Data = listItems;
                        log.Info("Connected to Active Directory server and contacts are loaded");
                    }


                    // As on the Exchange path, an empty directory result is still reported as
                    // success with a "Contacts not found" message.
                    if (listItems.Count == 0)
                    {
                        response.Message = "Contacts not found";
                        response.Success = true;
                        log.Info(response.Message);

                    };
                }
                catch (Exception ex)
                {
                    // The exception itself is logged, and the user sees only a generic retry
                    // message. Success stays false.
                    response.Message = "Failure Loading Address Book: Due to Network or Any Other Issue, Please Try Again.";
                    log.Error(response.Message);
                    log.Error("Exception Details:", ex);
                }
                return response;
            }

        }
        /// <summary>
        /// Office 365 version of LoadExchangeAddressBook, with the same ordered folder and category
        /// dispatch, duplicate filtering and empty-result rule. It has no directory fallback: any
        /// exception fails the call and discards the stored provider.
        /// </summary>
        public static Response LoadOffice365AddressBook(string office365SelectedFolder, string folderCategories)
        {
            Response response = new Response();
            response.Success = false;
            // A provider from LoadOffice365Folders or GetOffice365Provider is required before any
            // contacts can be read.
            if (GlobalData.Office365Provider == null)
            {
                response.Message = "Server provider not found due to not connected";
                log.Warn(response.Message);
                return response;
            }

            try
            {
                List<Contact> listItems = new List<Contact>();
                System.Collections.SortedList slCheckDuplicate = new System.Collections.SortedList();
                // Same exact, case-sensitive comparisons as the Exchange loader, so the UI must
                // pass folder and category strings exactly as the folder list produced them.
                if (office365SelectedFolder == "Global Address List")
                {
                    //Get Contacts " Global Address List"
                    log.Info("Loading Server Global Address List contacts ...");
                    foreach (DorroVo.Contact contact in GlobalData.Office365Provider.GetContacts())
                    {
                        if (!slCheckDuplicate.Contains(contact.Address))
                        {
                            listItems.Add(new Contact()
                            {
                                ID = contact.ID,
                                Name = contact.Name,
                                Company = contact.Company,
                                Faxnumber = contact.Fax
                            });
                            if (slCheckDuplicate[contact.Address] == null)
                            {
                                slCheckDuplicate.Add(contact.Address, contact.Name);
                            }
                        }
                    }
                    response.Data = listItems;
                    response.Success = true;
                    log.Info("Global Address List contacts loaded from server");
                }
                else if (office365SelectedFolder == "Contacts")
                {
                    log.Info("Server Global Address List loaded");
                    foreach (DorroVo.Contact contact in GlobalData.Office365Provider.GetContactDetails())
                    {
                        listItems.Add(new Contact()
                        {
                            ID = contact.ID,
                            Name = contact.Name,
                            Company = contact.Company,
                            Faxnumber = contact.Fax
                        });
                    }
                    response.Data = listItems;
                    response.Success = true;
                    log.Info("Contacts loaded from server ");
                }
                else if (folderCategories == "Private Contact Folder")
                {
                    log.Info("Server Global Address List loaded");
                    foreach (DorroVo.Contact contact in GlobalData.Office365Provider.GetPrivateContacts(office365SelectedFolder))
                    {
                        listItems.Add(new Contact()
                        {
                            ID = contact.ID,
                            Name = contact.Name,
                            Company = contact.Company,
                            Faxnumber = contact.Fax
                        });
                    }
                    response.Data = listItems;
                    response.Success = true;
                    log.Info("Contacts loaded from server ");
                }
                else if (folderCategories != "" && folderCategories != office365SelectedFolder)
                {

                    // The category string is passed on here, just as in the Exchange branch.
                    foreach (DorroVo.Contact contact in GlobalData.Office365Provider.GetPublicDistributionList(folderCategories))
                    {
                        listItems.Add(new Contact()
                        {
                            ID = contact.ID,
                            Name = contact.Name,
                            Company = contact.Company,
                            Faxnumber = contact.Fax
                        });
                    }
                    response.Data = listItems;
                    response.Success = true;
                }
                else if (folderCategories == office365SelectedFolder)
                {

                    foreach (DorroVo.Contact contact in GlobalData.Office365Provider.GetPrivateContacts(folderCategories))
                    {
                        listItems.Add(new Contact()
                        {
                            ID = contact.ID,
                            Name = contact.Name,
                            Company = contact.Company,
                            Faxnumber = contact.Fax
                        });
                    }
                    response.Data = listItems;
                    response.Success = true;

                }

                else
                {
                    foreach (DorroVo.Contact contact in GlobalData.Office365Provider.GetAllContacts(office365SelectedFolder))
                    {
                        listItems.Add(new Contact()
                        {
                            ID = contact.ID,
                            Name = contact.Name,
                            Company = contact.Company,
                            Faxnumber = contact.Fax
                        });
                    }

                    response.Data = listItems;
                    response.Success = true;
                }
                if (listItems.Count == 0)
                {
                    response.Message = "Contacts not found";
                    response.Success = true;
                    log.Info(response.Message);
                };
                return response;
            }
            catch(Exception ex)
            {
                // On failure the global Office 365 provider is cleared, so HasOffice365Provider
                // returns false and a new connection is needed before the next load.
                response.Message = "Connection cannot be established with Exchange / Active Directory / Office 365 server";
                response.Success = false;
                GlobalData.Office365Provider = null;
                log.Warn(response.Message,ex);
                return response;
            }

        }

        /// <summary>
        /// Method Call to load Folders from Outlook
        /// </summary>
        public static Response LoadOutlookAddressBookFolders(string outlookProfileName, Application app, bool isDefaultProfile = false)
        {
            OutLookContactProvider outlookContactProvider = null;
            Response response = new Response();
            response.Success = false;

            try
            {
                log.Info("Attempting to load the Outlook Address Book Folders");
                // The provider wraps the caller's Outlook Application. This method has no toBeQuit
                // parameter and never releases the COM object.
                outlookContactProvider = new OutLookContactProvider(app);
                // "Contacts" is always the first entry. The rest are added only for the default
                // profile, in a fixed order: All Contacts, Global Address List, shared groups,
                // distribution lists, contact groups and contact folders.
                List<AddressBookFolder> folders = new List<AddressBookFolder>();

                //Contacts
                folders.Add(new AddressBookFolder() { DisplayItem = "Contacts", FolderCategories = "Contacts" });

                //All the other lists must only be applicable for the default profile
                if (isDefaultProfile)
                {
                    // The display and category strings used here are the values
                    // LoadOutlookAddressBook compares against, so renaming one breaks that
                    // dispatch.
                    folders.Add(new AddressBookFolder() { DisplayItem = "All Contacts", FolderCategories = "All Contacts" });
                    //Get Contacts " Global Address List"
                    folders.Add(new AddressBookFolder() { DisplayItem = "Global Address List", FolderCategories = "Global Address List" });

                    //shared Contact group in Outlook
                    foreach (var folder in outlookContactProvider.GetSharedContactsGroup("Shared Contacts"))
                    {
                        folders.Add(folder);
                    }
                    //Distribution lists in Outlook
                    foreach (var folder in outlookContactProvider.GetDistributionList("All Distributions Lists"))
                    {
                        folders.Add(folder);
                    }
                    //Contact Groups in Outlook
                    foreach (var folder in outlookContactProvider.GetOutlookContactGroupFolder())
                    {
                        folders.Add(folder);
                    }
                    //Contact folders in Outlook
                    foreach (var folder in outlookContactProvider.GetOutlookContactFolder())
                    {
                        folders.Add(folder);
                    }
                }
                // If any provider call throws, the partly built list is dropped and only the
                // failure message is returned.
                response.Success = true;
                response.Data = folders;
                return response;
            }
            catch (Exception ex)
            {
                // The message reports only the exception's message, while the full exception goes
                // to the error log.
                response.Message = "Load Outlook Folders: " + ex.Message;
                log.Info(response.Message);
                log.Error("Exception Details:", ex);
                return response;
            }

        }

        /// <summary>
        /// Method Call to load the Mailboxes from Outlook
        /// </summary>
        public static Response LoadOutlookMailboxList(Application app)
        {
            Response response = new Response();
            response.Success = false;

            try
            {
                log.Info("Attempting to load the Outlook MailboxList");
                // The provider wraps the caller's Outlook Application, and this method never
                // releases it.
                OutLookContactProvider outlookContactProvider = new OutLookContactProvider(app);
                List<DorroVo.Mailbox> mailboxes = new List<DorroVo.Mailbox>();
                string Error = "";
                // Each mailbox is copied into a new Mailbox carrying only its name and default
                // flag.
                foreach (DorroVo.Mailbox mailbox in outlookContactProvider.GetOutlookMailboxList(ref Error))
                {
                    mailboxes.Add(new DorroVo.Mailbox(mailbox.MailboxName, mailbox.IsDefaultMailbox));
                }
                // A non-blank Error makes the call fail even when mailboxes were collected, and
                // those mailboxes are discarded.
                if (!string.IsNullOrWhiteSpace(Error))
                {
                    log.Info(Error);
                    response.Success = false;
                    response.Message = "Contacts not found in Global outlook contacts";
                    log.Info("Contacts not found in Global outlook contacts");
                    return response;
                }
                response.Success = true;
                response.Data = mailboxes;
                return response;
            }
            catch (Exception ex)
            {
                response.Message = "Load Outlook Folders: " + ex.Message;
                log.Info(response.Message);
                log.Error("Exception Details:", ex);
                return response;
            }
        }

        /// <summary>
        /// Method Call to Load Address Book from Outlook
        /// </summary>
        public static Response LoadOutlookAddressBook(string addressBookFolder, string folderCategories, bool outlookAlreadyRunning, Application app, bool toBeQuit)
        {
            Response response = new Response();
            response.Success = false;

            OutLookContactProvider outlookContactProvider = null;
            try
            {
                log.Info("Attempting to load the Outlook Address Book");
                string Error = "";
                List<Contact> listItems = new List<Contact>();
                // Every branch maps Outlook contacts to Contact with Name, Company and Fax only;
                // no ID is set, unlike the server loaders.
                outlookContactProvider = new OutLookContactProvider(app);
                // Records contact addresses so the "All Contacts" branch can leave out
                // shared-group entries already seen in the main list.
                System.Collections.SortedList slCheckDuplicate = new System.Collections.SortedList();
                // Folder-name checks for the global list and Contacts come first, then category
                // checks, and the "All Contacts" folder-name check only after those. Folder "All
                // Contacts" with category "Contact Group" therefore takes the group path.
                if (addressBookFolder == "Global Address List")
                {
                    //Get Contacts " Global Address List"
                    log.Info("Loading Outlook's Global Address List contacts...");
                    foreach (DorroVo.Contact contact in outlookContactProvider.GetOutlookContacts(ref Error))
                    {
                        listItems.Add(new Contact()
                        {
                            Name = contact.Name,
                            Company = contact.Company,
                            Faxnumber = contact.Fax
                        });
                        // Contacts with a null Address are added but not recorded, because a
                        // SortedList cannot take a null key.
                        if (contact.Address != null && slCheckDuplicate[contact.Address] == null)
                        {
                            slCheckDuplicate.Add(contact.Address, contact.Name);
                        }
                    }
                    // A non-blank Error after the loop makes the result a failure and discards the
                    // collected contacts.
                    if (!string.IsNullOrWhiteSpace(Error))
                    {
                        log.Info(Error);
                        response.Success = false;
                        response.Message = "Contacts not found in Global outlook contacts";
                        log.Info("Contacts not found in Global outlook contacts");
                        return response;
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(Error))
                        {
                            log.Info(Error);
                        }
                        response.Success = true;
                        response.Data = listItems;
                        log.Info("Outlook Global Address List contacts loaded");
                    }
                    return response;
                }
                else if (addressBookFolder == "Contacts")
                {
                    log.Info("Loading Outlook Contacts...");
                    // Error is passed by reference and checked once the loop ends, as in the other
                    // branches.
                    foreach (DorroVo.Contact contact in outlookContactProvider.GetPrivateContacts(ref Error))
                    {
                        listItems.Add(new Contact()
                        {
                            Name = contact.Name,
                            Company = contact.Company,
                            Faxnumber = contact.Fax
                        });
                    }
                    if (!string.IsNullOrWhiteSpace(Error))
                    {
                        log.Info(Error);
                        response.Success = false;
                        response.Message = "Contacts not found in Contact folder.";
                        log.Info("Contacts not found in Contact folder.");
                        return response;
                    }
                    response.Success = true;
                    response.Data = listItems;
                    log.Info("Outlook Global Address List contacts loaded");

                }
                else if ("Contact Group" == folderCategories)
                {
                    log.Info("Loading Outlook's contact group members...");
                    foreach (DorroVo.Contact contact in outlookContactProvider.GetGroupContactsMembers(ref Error, addressBookFolder))
                    {
                        listItems.Add(new Contact()
                        {
                            Name = contact.Name,
                            Company = contact.Company,
                            Faxnumber = contact.Fax
                        });
                    }
                    if (!string.IsNullOrWhiteSpace(Error))
                    {
                        log.Info(Error);
                        response.Success = false;
                        response.Message = "Contacts not found in Contact folder.";
                        log.Info("Contacts not found in Contact folder.");
                        return response;
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(Error))
                        {
                            log.Info(Error);
                        }
                        response.Success = true;
                        response.Data = listItems;
                        log.Info("Outlook Global Address List contacts loaded");
                    }

                }
                else if (folderCategories == "Contact Folder")
                {
                    log.Info("Loading Outlook's Contact folder items...");
                    // This call takes no Error argument, so Error stays as set above and the check
                    // after the loop depends only on earlier branches.
                    foreach (DorroVo.Contact contact in outlookContactProvider.ItemsInFolder(addressBookFolder))
                    {
                        listItems.Add(new Contact()
                        {
                            Name = contact.Name,
                            Company = contact.Company,
                            Faxnumber = contact.Fax
                        });
                    }
                    if (!string.IsNullOrWhiteSpace(Error))
                    {
                        log.Info(Error);
                        response.Success = false;
                        response.Message = "Contacts not found in the folder";
                        log.Info(response.Message);
                        return response;
                    }

                    response.Success = true;
                    response.Data = listItems;
                    log.Info("Outlook items loaded from folder");

                }
                else if (folderCategories == "Shared Contacts")
                {
                    log.Info("Loading Outlook's shared contacts...");
                    foreach (DorroVo.Contact contact in outlookContactProvider.GetSharedContactsMembers(ref Error, addressBookFolder))
                    {
                        listItems.Add(new Contact()
                        {
                            Name = contact.Name,
                            Company = contact.Company,
                            Faxnumber = contact.Fax
                        });
                    }
                    if (!string.IsNullOrWhiteSpace(Error))
                    {
                        log.Info(Error);
                        response.Success = false;
                        response.Message = "Contacts not found in shared contacts";
                        log.Info(response.Message);
                        return response;
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(Error))
                        {
                            log.Info(Error);
                        }
                        response.Success = true;
                        response.Data = listItems;
                        log.Info("Outlook's Shared contacts loaded");
                    }
                }
                else if (addressBookFolder == "All Contacts")
                {
                    // "All Contacts" merges two sources: every contact from GetOutlookContacts,
                    // then shared-group contacts whose address was not seen.
                    log.Info("Loading Outlook contacts");
                    foreach (DorroVo.Contact contact in outlookContactProvider.GetOutlookContacts(ref Error))
                    {
                        listItems.Add(new Contact()
                        {
                            Name = contact.Name,
                            Company = contact.Company,
                            Faxnumber = contact.Fax
                        });
                        if (contact.Address != null && slCheckDuplicate[contact.Address] == null)
                        {
                            slCheckDuplicate.Add(contact.Address, contact.Name);
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(Error))
                    {
                        log.Info(Error);
                        response.Success = false;
                        response.Message = "Contacts not found in Global outlook contacts";
                        log.Info(response.Message);
                        return response;
                    }
                    else
                    {
                        // Main contacts with addresses A and B, followed by shared entries B, C
                        // and one with no address, give four items: A, B, C and the address-less
                        // entry.
                        foreach (DorroVo.Contact contact in outlookContactProvider.GetOutlookSharedGroup(ref Error))
                        {
                            // Entries without an address are always added, since there is no key
                            // to test them against.
                            if (contact.Address == null || !slCheckDuplicate.Contains(contact.Address))
                            {
                                listItems.Add(new Contact()
                                {
                                    Name = contact.Name,
                                    Company = contact.Company,
                                    Faxnumber = contact.Fax
                                });
                            }
                        }
                        // Error is shared with the first pass. A second-pass error only logs a
                        // warning, and the call still succeeds with the merged list.
                        if (!string.IsNullOrWhiteSpace(Error))
                        {
                            log.Warn(Error);
                        }
                        response.Success = true;
                        response.Data = listItems;
                        log.Info("Outlook contacts loaded");
                    }
                    return response;
                }
                else if (folderCategories == "All Distributions Lists")
                {
                    // The selected folder name identifies which distribution list's members to
                    // read.
                    log.Info("Loading Outlook's distribution lists contacts...");
                    foreach (DorroVo.Contact contact in outlookContactProvider.GetDistributionListMembers(ref Error, addressBookFolder))
                    {
                        listItems.Add(new Contact()
                        {
                            Name = contact.Name,
                            Company = contact.Company,
                            Faxnumber = contact.Fax
                        });
                    }
                    if (!string.IsNullOrWhiteSpace(Error))
                    {
                        log.Info(Error);
                        response.Success = false;
                        response.Message = "Contacts not found in All Distributions Lists";
                        log.Info(response.Message);
                        return response;
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(Error))
                        {
                            log.Info(Error);
                        }
                        response.Success = true;
                        response.Data = listItems;
                        log.Info("Outlook Distribution lists Contacts loaded.");
                    }
                }
                else
                {
                    // No folder or category matched, so the call fails with "Contacts not found"
                    // and no provider query is made.
                    response.Message = "Contacts not found";
                    log.Info(response.Message);
                    response.Success = false;
                };

                return response;
            }
            catch (Exception ex)
            {

                // Any provider exception gives a failed Response carrying the exception's message.
                // The finally below still runs.
                response.Message = "Error in creating address book:" + ex.Message;
                log.Info(response.Message);
                log.Error("Exception Details:", ex);
                return response;
            }
            finally
            {
                // Runs on every exit, including early returns and exceptions. When toBeQuit is
                // set, the COM wrapper is released, so the caller's Application reference becomes
                // unusable once the wrapper's count reaches zero. Setting app to null affects only
                // this parameter.
                if (toBeQuit && app != null) { Marshal.ReleaseComObject(app); app = null; }
            }

        }

        /// <summary>
        /// Method Call to Load Address Book from Outlook's Mailbox
        /// </summary>
        public static Response LoadOutlookMailboxAddressBook(string addressBookFolderName, string mailboxName, Application app, bool toBeQuit)
        {
            Response response = new Response();
            response.Success = false;

            try
            {
                log.InfoFormat("Attempting to load the Outlook Address Book from Mailbox {0}", mailboxName);

                // Only the "Contacts" folder is supported for other mailboxes, and any other name
                // fails before a provider is built. The finally still releases app on that path.
                if (addressBookFolderName != "Contacts")
                {
                    response.Message = "Invalid Folder Name";
                    log.Info(response.Message);
                    response.Success = false;
                    return response;
                }

                string Error = "";
                List<Contact> listItems = new List<Contact>();
                OutLookContactProvider outlookContactProvider = new OutLookContactProvider(app);

                log.Info("Loading Mailbox Contacts...");
                // Contacts are read from the named mailbox and mapped without ID.
                foreach (DorroVo.Contact contact in outlookContactProvider.GetMailboxContacts(ref Error, mailboxName))
                {
                    listItems.Add(new Contact()
                    {
                        Name = contact.Name,
                        Company = contact.Company,
                        Faxnumber = contact.Fax
                    });
                }
                // A non-blank Error discards the collected contacts and fails the call.
                if (!string.IsNullOrWhiteSpace(Error))
                {
                    log.Info(Error);
                    response.Success = false;
                    response.Message = "Contacts not found in Mailbox.";
                    log.Info("Contacts not found in Mailbox.");
                    return response;
                }
                response.Success = true;
                response.Data = listItems;
                log.InfoFormat("Outlook contacts are loaded from mailbox {0}", mailboxName);

                return response;
            }
            catch (Exception ex)
            {

                response.Message = "Error in creating address book:" + ex.Message;
                log.Info(response.Message);
                log.Error("Exception Details:", ex);
                return response;
            }
            finally
            {
                // Same release rule as LoadOutlookAddressBook, applied on every exit.
                if (toBeQuit && app != null) { Marshal.ReleaseComObject(app); app = null; }
            }

        }

        /// <summary>
        /// Method Call to Get Outlook EmailID
        /// </summary>
        public static Response EmailID(Application app, bool toBeQuit)
        {
            string email;
            Response response = new Response();
            response.Success = false;

            try
            {
                log.Info("Searching Outlook profile..");
                OutLookContactProvider outlookContactProvider = new OutLookContactProvider(app);

                //Get Outlook emailID
                email = outlookContactProvider.EmailID();
                // Success is set even when the returned address is null or empty. DefaultProfile,
                // by contrast, requires a non-empty value.
                response.Success = true;
                response.Data = email;
                log.Info("Outlook profile found");
                return response;
            }
            catch (Exception ex)
            {
                response.Message = "Outlook profile found:" + ex.Message;
                log.Info(response.Message);
                log.Error("Outlook profile found.", ex);
                return response;
            }
            finally
            {
                // Same conditional COM release as the other Outlook loaders.
                if (toBeQuit && app != null) { Marshal.ReleaseComObject(app); app = null; }
            }

        }


        /// <summary>
        /// Method Call to Get Outlook Default Profile
        /// </summary>
        public static Response DefaultProfile(Application app, bool toBeQuit)
        {
            string email = "";
            Response response = new Response();
            response.Success = false;

            try
            {
                log.Info("Searching Outlook profile..");
                OutLookContactProvider outlookContactProvider = new OutLookContactProvider(app);

                //Get Outlook emailID
                email = outlookContactProvider.DefaultProfile();
                // An empty or null profile leaves Success false without any Message, so callers
                // cannot tell it apart from a failure by text.
                if (!string.IsNullOrEmpty(email))
                {
                    response.Success = true;
                    response.Data = email;
                    log.Info("Outlook profile found");
                }
                return response;
            }
            catch (Exception ex)
            {
                response.Message = "Outlook profile found:" + ex.Message;
                log.Info(response.Message);
                log.Error("Outlook profile found.", ex);
                return response;
            }
            finally
            {
                // Same conditional COM release as the other Outlook loaders.
                if (toBeQuit && app != null) { Marshal.ReleaseComObject(app); app = null; }
            }

        }

        /// <summary>
        /// Method Call to Get Contacts from Local Public Address Book
        /// </summary>
        public static List<Contact> GetContacts(string AddressBookName)
        {
            // There is no exception handling: provider lookup, store lookup and listing errors
            // propagate to the caller.
            List<Contact> printToFaxContacts = new List<Contact>();
            // The provider is chosen from the address book's name, so the same name must be passed
            // to both the provider lookup and Get.
            var contactStoreProvider = AddressBookConfig.GetContactStoreProvider(AddressBookName);
            var contactStore = contactStoreProvider.Get(AddressBookName);
            var contacts = contactStore.ListContacts();

            // Only Name, Company and FaxNumber are copied, and ContactId is not carried over.
            foreach (ContactStoreProvider.Contact contact in contacts)
            {
                printToFaxContacts.Add(new Contact()
                {
                    Name = contact.Name,
                    Company = contact.Company,
                    Faxnumber = contact.FaxNumber
                });
            }
            return printToFaxContacts;
        }

        /// <summary>
        /// Method Call to Get Address Books
        /// </summary>
        public static GetAddressBooksResponse GetAddressBooks()
        {
            try
            {
                log.Info("Attempting to get the Address Books");
                // Local stores are listed first and remote stores second. SetDefaultAddressBook
                // relies on that order when two books share a display name.
                List<AddressBook> addressBooks = new List<AddressBook>();

                foreach (ContactStoreProvider.IContactStore cs in AddressBookConfig.LocalContactStoreProvider.List())
                {
                    AddressBook book = new AddressBook();
                    book.AddressBookType = AddressBookType.Local;
                    book.Name = cs.Name;
                    // Each local store is classified by its name prefix and shown with a fixed
                    // number of leading characters removed. The three checks are independent and
                    // each cuts from the full stored name, so if a name matched several prefixes
                    // the last matching check would decide both type and display name.
                    if (cs.Name.StartsWith(AddressBookConfig.OutlookAddressBookNamePrefix))
                    {
                        book.AddressBookType = AddressBookType.Outlook;
                        book.Name = cs.Name.Substring(8);
                    }
                    if (cs.Name.StartsWith(AddressBookConfig.ExchangeAddressBookNamePrefix))
                    {
                        book.AddressBookType = AddressBookType.Exchange;
                        book.Name = cs.Name.Substring(9);
                    }
                    if (cs.Name.StartsWith(AddressBookConfig.Office365AddressBookNamePrefix))
                    {
                        book.AddressBookType = AddressBookType.Office365;
                        book.Name = cs.Name.Substring(10);
                    }
                    book.ID = cs.ContactStoreId;
                    book.Records = cs.Records;
                    book.CanDelete = cs.CanDelete;
                    addressBooks.Add(book);
                }

                // Every remote store is reported as Imported with its full stored name, and no
                // prefix stripping is done.
                foreach (ContactStoreProvider.IContactStore store in AddressBookConfig.RemoteContactStoreProvider.List())
                {
                    AddressBook book = new AddressBook();
                    book.ID = store.ContactStoreId;
                    book.Name = store.Name;
                    book.Records = store.Records;
                    book.AddressBookType = AddressBookType.Imported;
                    book.CanDelete = store.CanDelete;
                    addressBooks.Add(book);
                }

                // Exactly one book is marked default when a match exists; see
                // SetDefaultAddressBook.
                SetDefaultAddressBook(addressBooks);
                return new GetAddressBooksResponse(0, "Success", true, addressBooks);
                
            }
            catch (Exception ex)
            {
                // The failure response carries a fixed message and a null list, and the exception
                // text appears only in the log.
                GetAddressBooksResponse response = new GetAddressBooksResponse(0, "Error occurred while getting address books: ", false, null);
                log.Error("Exception Details:", ex);
                return response;
            }
        }


        /// <summary>
        /// Marks the first book whose display name equals GlobalData.DefaultAddressBookName.
        /// Otherwise it marks the first book named "Default" and rewrites the global default to
        /// "Default". If neither exists, no book is marked and the global is unchanged. Both
        /// earlier lookups use the same test, so HasLogin does not change the outcome.
        /// </summary>
        private static void SetDefaultAddressBook(List<AddressBook> listAddressBooks)
        {
            log.Info("Attempting to set default address book");
            if (GlobalData.HasLogin)
            {
                var firstExchangeAddressBookFound = listAddressBooks.Where(list => list.Name == GlobalData.DefaultAddressBookName).FirstOrDefault();
                if (firstExchangeAddressBookFound != null)
                {
                    firstExchangeAddressBookFound.IsDefault = true;
                    return;
                }
            }

            // Matching uses the display name after prefix stripping. A local book "Team" and an
            // Outlook book shown as "Team" collide, and the one listed first wins.
            var firstAddressBookFound = listAddressBooks.Where(list => list.Name == GlobalData.DefaultAddressBookName).FirstOrDefault();
            if (firstAddressBookFound != null)
            {
                firstAddressBookFound.IsDefault = true;
                return;
            }

            // Only reached when the configured default name matched no book.
            var firstDefaultForUnAuthenticatedUserAddressBookFound = listAddressBooks.Where(list => list.Name == "Default").FirstOrDefault();
            if (firstDefaultForUnAuthenticatedUserAddressBookFound != null)
            {
                GlobalData.DefaultAddressBookName = "Default";
                firstDefaultForUnAuthenticatedUserAddressBookFound.IsDefault = true;
                return;
            }
        }

        /// <summary>
        /// Names come straight from the providers, local first and then remote. Prefixes are not
        /// stripped as in GetAddressBooks, and duplicates are kept.
        /// </summary>
        public static List<string> PopulateAddressBookNames()
        {
            List<string> addressBookNames = new List<string>();
            addressBookNames.AddRange(AddressBookConfig.LocalContactStoreProvider.GetContactStoreNames());
            addressBookNames.AddRange(AddressBookConfig.RemoteContactStoreProvider.GetContactStoreNames());
            return addressBookNames;
        }

        /// <summary>
        /// Method Call to Create Address Book
        /// </summary>
        public static Response CreateAddressBook(string addressBookName, AddressBookType addressBookType, string addressBookLocation)
        {
            Response response = new Response();
            response.Success = false;

            // The type prefix is added before validation, so the emptiness and existence checks
            // see the stored name. For these three types an empty user-entered name fails only if
            // the prefix itself is empty.
            if (addressBookType == AddressBookType.Outlook)
            {
                addressBookName = AddressBookConfig.OutlookAddressBookNamePrefix + addressBookName;
            }

            if (addressBookType == AddressBookType.Exchange)
            {
                addressBookName = AddressBookConfig.ExchangeAddressBookNamePrefix + addressBookName;
            }

            if (addressBookType == AddressBookType.Office365)
            {
                addressBookName = AddressBookConfig.Office365AddressBookNamePrefix + addressBookName;
            }


            // The emptiness test runs on the possibly prefixed name from above.
            bool addressBookEmpty = string.IsNullOrEmpty(addressBookName); ;
            bool addressBookExists = false;

            if (!addressBookEmpty)
            {
                // Existence is checked by exact name against the provider that
                // GetContactStoreProvider picks for that name. This is the same test
                // IsAddressBookExist performs.
                addressBookExists = AddressBookConfig.GetContactStoreProvider(addressBookName).GetContactStoreNames().Contains(addressBookName);
            }


            // Local, Outlook, Exchange and Office365 books are all created in the local provider.
            // Imported and Shared books are registered with the remote provider. Any other type
            // matches no case and returns success without creating anything.
            switch (addressBookType)
            {
                case AddressBookType.Local:
                case AddressBookType.Outlook:
                case AddressBookType.Exchange:
                case AddressBookType.Office365:
                    if (addressBookEmpty)
                    {
                        response.Message = "Address book name cannot be empty";
                        log.Info(response.Message);
                        return response;
                    }

                    if (addressBookExists)
                    {
                        response.Message = "Address book already exists";
                        log.Info(response.Message);
                        return response;
                    }

                    // A new local store carries the prefixed name, so GetAddressBooks can classify
                    // it again by prefix.
                    ContactStoreProvider.IContactStore store = ContactStoreProvider.ContactStoreFactory.NewLocalContactStore();
                    store.Name = addressBookName;

                    try
                    {
                        AddressBookConfig.LocalContactStoreProvider.Create(store);
                    }
                    catch (Exception ex)
                    {
                        response.Message = "Failure in loading address book: " + ex.Message;
                        log.Info(response.Message);
                        log.Error("Exception Details:", ex);
                        return response;
                    }
                    break;


                // An imported book needs a non-empty name that does not exist yet, plus a target
                // folder.
                case AddressBookType.Imported:
                    if (addressBookEmpty)
                    {
                        response.Message = "Address book name cannot be empty";
                        log.Info(response.Message);
                        return response;
                    }

                    if (addressBookExists)
                    {
                        response.Message = "Address book already exists";
                        log.Info(response.Message);
                        return response;
                    }

                    if (string.IsNullOrEmpty(addressBookLocation))
                    {
                        response.Message = "File location cannot be empty";
                        log.Info(response.Message);
                        return response;
                    }

                    ContactStoreProvider.IContactStore importedStore = ContactStoreProvider.ContactStoreFactory.NewLocalContactStore();
                    importedStore.Name = addressBookName;
                    // The store is placed in a subfolder named after the book inside the chosen
                    // location: location "…\Books" and name "Team" give "…\Books\Team".
                    importedStore.SetLocation(Path.Combine(addressBookLocation, addressBookName));
                    try
                    {
                        AddressBookConfig.RemoteContactStoreProvider.Create(importedStore);
                    }
                    catch (Exception ex)
                    {
                        response.Message = "Failure in loading address book: " + ex.Message;
                        log.Info(response.Message);
                        log.Error("Exception Details:", ex);
                        return response;
                    }

                    break;


                // A shared book attaches an existing folder. The name argument is not checked for
                // emptiness, and the existence check uses that argument rather than the
                // folder-derived name used below.
                case AddressBookType.Shared:
                    if (addressBookExists)
                    {
                        response.Message = "Address book already exists";
                        log.Info(response.Message);
                        return response;
                    }

                    if (string.IsNullOrEmpty(addressBookLocation))
                    {
                        response.Message = "File location cannot be empty";
                        log.Info(response.Message);
                        return response;
                    }

                    // The folder counts as a contact store only if it contains ContactStore.xml,
                    // the same file PopulateRemoteContacts deserializes.
                    bool storeFileExist = File.Exists(Path.Combine(addressBookLocation, "ContactStore.xml"));
                    // The book is named after the folder's last path segment, so "…\Shared\Sales"
                    // becomes "Sales".
                    string importedAddressBookName = new DirectoryInfo(addressBookLocation).Name;
                    if (!storeFileExist)
                    {
                        response.Message = "File location does not contain contacts";
                        log.Info(response.Message);
                        return response;
                    }


                    // No new folder is created here; the store points at the existing location.
                    ContactStoreProvider.IContactStore sharedStore = ContactStoreProvider.ContactStoreFactory.NewLocalContactStore();
                    sharedStore.Name = importedAddressBookName;
                    sharedStore.SetLocation(addressBookLocation);

                    try
                    {
                        AddressBookConfig.RemoteContactStoreProvider.Create(sharedStore);
                    }
                    catch (Exception ex)
                    {
                        response.Message = "Error in creating address book:" + ex.Message;
                        log.Info(response.Message);
                        log.Error("Exception Details:", ex);
                        return response;
                    }
                    break;
            }


            // Reached only after a successful Create, or for a type not handled by the switch.
            response.Success = true;
            return response;
        }


        /// <summary>
        /// Method Call to Populate Address Book Contacts
        /// </summary>
        public static DataTable PopulateAddressBookContacts(string selectedAddressBook)
        {
            try
            {
                // Any failure, such as an unknown name or an unreadable store, returns null
                // instead of an empty table, so callers must check for null.
                ContactStoreProvider.IContactStore store = AddressBookConfig.GetContactStoreProvider(selectedAddressBook).Get(selectedAddressBook);
                List<ContactStoreProvider.Contact> contacts = store.ListContacts();
                return ConvertContactsToDataTable(store, contacts);
            }
            catch (Exception e)
            {
                log.Error("Error: Populate Address Book Contacts:", e);
                return null;
            }
        }

        /// <summary>
        /// Method Call to Get Address Book Contacts Root Path
        /// </summary>
        public static string GetAddressBookContactsRootPath(string selectedAddressBook)
        {
            try
            {
                // Path.GetDirectoryName drops the last segment of the store's location, so a store
                // at "…\Books\Team" gives "…\Books". Failures return null.
                return Path.GetDirectoryName(AddressBookConfig.GetContactStoreProvider(selectedAddressBook).Get(selectedAddressBook).GetLocation());
            }
            catch (Exception e)
            {
                log.Error("Error: GetAddressBookContactsPath ", e);
                return null;
            }
        }

        /// <summary>
        /// Method Call to Get Default Outlook Profile EmailAddress
        /// </summary>
        public static string GetDefaultProfileEmailAddress(Application app)
        {
            try
            {
                log.Info("Attempting to load the default profile email address");
                // The caller's Application is wrapped but not released here, and failures return
                // null.
                return new OutLookContactProvider(app).GetDefaultProfileEmailAddress();
            }
            catch (Exception e)
            {
                log.Error("Error: GetDefaultProfileEmailAddress ", e);
                return null;
            }
        }

        /// <summary>
        /// Method Call to Update Information on the Default Mailbox and target
        /// </summary>
        public static void UpdateOutlookDefaultMailboxInfo()
        {
            try
            {
                log.Info("Attempting to load the default profile email address");
                // The parameterless provider constructor is used, and GlobalData supplies the
                // credential info. Errors are only logged.
                new OutLookContactProvider().UpdateDefaultMailbox(GlobalData.OutlookExchangeAddressBookCredentailsInfo);
            }
            catch (Exception e)
            {
                log.Error("Error while updating default mailbox : ", e);
            }
        }

        /// <summary>
        /// Method Call to Populate Remote Contacts
        /// </summary>
        public static DataTable PopulateRemoteContacts(string location)
        {
            try
            {
                // A remote store folder is read by concatenating two fixed file names onto the
                // given location with a backslash.
                ContactStoreProvider.LocalContactStore store = AddressBookConfig.DeserializeContactStore(location + "\\ContactStore.xml");
                List<ContactStoreProvider.Contact> contacts = AddressBookConfig.DeserializeContacts(location + "\\Contacts.xml");
                return ConvertContactsToDataTable(store, contacts);
            }
            catch (Exception e)
            {
                log.Error("Error: Populate Address Book Contacts:", e);
                return null;
            }
        }

        /// <summary>
        /// Method Call to Generate New Address Book Contacts in addition to the columns defined below
        /// </summary>
        /// <param name="selectedAddressBook"></param>
        /// <returns></returns>
        public static DataTable GenerateNewAddressBookContacts(string selectedAddressBook)
        {
            try
            {
                // The column names are added by string, which creates string-typed columns. Their
                // order matches the value arrays ConvertContactsToDataTable adds, so both must
                // change together. The table is named after the address book.
                return new DataTable(selectedAddressBook)
                {
                    Columns =
                    {
                       "ID", "Name", "Company", "Fax Number"
                    }
                };
            }
            catch (Exception e)
            {
                log.Error("Error: Generate New Address Book Contacts: ", e);
                return null;
            }
        }

        /// <summary>
        /// Method Call to check if AddressBook Exists
        /// </summary>
        /// <param name="addressBookName"></param>
        /// <returns></returns>
        public static bool IsAddressBookExist(string addressBookName)
        {
            // The match is exact and case-sensitive. Outlook, Exchange and Office365 books are
            // stored with their prefix, so callers must pass the prefixed name for those.
            return AddressBookConfig.GetContactStoreProvider(addressBookName).GetContactStoreNames().Contains(addressBookName);
        }

        /// <summary>
        /// Method Call to convert contactstore to a DataTable
        /// </summary>
        /// <param name="contactStore"></param>
        /// <param name="contacts"></param>
        /// <returns></returns>
        public static DataTable ConvertContactsToDataTable(ContactStoreProvider.IContactStore contactStore, List<ContactStoreProvider.Contact> contacts)
        {
            DataTable dataTable = GenerateNewAddressBookContacts(contactStore.Name);
            // A null or empty contact list still returns a table with the four columns and no
            // rows.
            if (contacts == null || contacts.Count == 0)
            {
                dataTable.AcceptChanges();
                return dataTable;
            }

            // Rows are added in list order, with ID, Name, Company and Fax Number in the column
            // order set by GenerateNewAddressBookContacts.
            foreach (ContactStoreProvider.Contact contact in contacts)
            {
                dataTable.Rows.Add(new object[]
                {
                    contact.ContactId,
                    contact.Name,
                    contact.Company,
                    contact.FaxNumber
                });
            }
            // AcceptChanges leaves every loaded row Unchanged, so later edits are tracked relative
            // to the loaded contacts.
            dataTable.AcceptChanges();
            return dataTable;
        }

        /// <summary>
        /// Method Call to add to an Address Book
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Company"></param>
        /// <param name="FaxNumber"></param>
        /// <param name="AddressBookName"></param>
        /// <returns></returns>
        public static string AddToAddressBook(string Name, string Company, string FaxNumber, string AddressBookName)
        {
            // This only delegates, and the returned string is whatever AddressBookConfig produces.
            return AddressBookConfig.GetContactStoreDataTable(Name, Company, FaxNumber, AddressBookName);
        }

        /// <summary>
        /// Method call to delete contact store
        /// </summary>
        public static bool DeleteAddressBook(string addressBookName)
        {
            // The current default book cannot be deleted. The comparison is exact against
            // GlobalData.DefaultAddressBookName.
            if (addressBookName == GlobalData.DefaultAddressBookName)
            {
                log.Info("You can not delete the default address book");
                return false;
            }

            try
            {
                // The provider is resolved from the name, and any failure returns false after
                // logging.
                AddressBookConfig.GetContactStoreProvider(addressBookName).Delete(addressBookName);
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Error deleting contact store:", ex);
                return false;
            }
        }

        /// <summary>
        /// Method call to save default address book name
        /// </summary>
        public static bool SaveDefaultAddressBook(string addressBookName)
        {
            try
            {
                // When logged out, the choice is kept only in memory for this run, and nothing is
                // written to a file.
                if (!GlobalData.HasLogin)
                {
                    GlobalData.DefaultAddressBookName = addressBookName;
                    return true;
                }

                // Logged-in users persist the choice in the file at UserAccountFilePath, using the
                // same read-or-create pattern as the credential writers.
                P2FModels.UserAccountDataSet.UserAccountDataTable userAccountData = LocalXMLService.ReadUserAccountDataSet(UserAccountFilePath);
                if (userAccountData == null)
                {
                    userAccountData = LocalXMLService.CreateNewAccountData();
                }
                if (userAccountData != null)
                {
                    userAccountData.AcceptChanges();
                    userAccountData.AcceptChanges();
                    P2FModels.UserAccountDataSet.UserAccountRow row = userAccountData.FirstOrDefault();

                    // If the table has no row, nothing is written and the in-memory default stays
                    // unchanged, yet the method still returns true.
                    if (row != null)
                    {
                        row.DefaultAddressBook = addressBookName; ;
                        LocalXMLService.WriteUserAccountDataSet(userAccountData, UserAccountFilePath);
                        GlobalData.DefaultAddressBookName = addressBookName;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Save default address book in local file: " + ex.Message);
                return false;
            }

        }

        /// <summary>
        /// Method Call to export contacts
        /// </summary>
        public static Response ExportContacts(string fileName, DataTable contactsTable)
        {
            Response response = new Response();
            response.Success = false;

            try
            {
                // An empty file name means the user chose no file. It returns Success false with
                // no message, while ExportAddressBook reports success in that case.
                if (!string.IsNullOrEmpty(fileName))
                {
                    log.InfoFormat("Exporting contacts to file: {0}", fileName);

                    // An empty table fails with a message before a writer is created, so no file
                    // is produced.
                    if (contactsTable.Rows.Count == 0)
                    {
                        response.Message = "No records found to export";
                        log.Info(response.Message);
                        response.Success = false;
                        return response;
                    }

                    AddressBookCSVWriter writer = new AddressBookCSVWriter(fileName);
                    // The exported count is the value WriteRecords returns for this table.
                    response.Message = writer.WriteRecords(contactsTable) + " records exported";
                    log.Info(response.Message);
                    response.Success = true;
                    return response;
                }
                else
                {
                    log.DebugFormat("No file selected, clearing bindings");
                    response.Success = false;
                    return response;
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "Unhandled error while attempting export of the address book";
                log.Error(errorMessage, ex);
                response.Message = errorMessage + ex.Message;
                response.Success = false;
                return response;
            }
            finally
            {
                log.DebugFormat("<<< {0}", "ExportContacts");
            }
        }

        /// <summary>
        /// Method Call to export an address book
        /// </summary>
        public static Response ExportAddressBook(string fileName, string selectedAddressBook)
        {
            Response response = new Response();
            response.Success = false;

            try
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    log.InfoFormat("Exporting addresses to file: {0}", fileName);
                    ContactStoreProvider.IContactStore store = AddressBookConfig.GetContactStoreProvider(selectedAddressBook).Get(selectedAddressBook);

                    // A store with zero records is reported as success with a message, and no file
                    // is written. ExportContacts treats an empty table as a failure.
                    if (store.Records == 0)
                    {
                        response.Message = "No records found to export";
                        log.Info(response.Message);
                        response.Success = true;
                        return response;
                    }

                    AddressBookCSVWriter writer = new AddressBookCSVWriter(fileName);
                    writer.WriteRecords(store);
                    // The message uses the store's Records count, not a count returned by the
                    // writer.
                    response.Message = store.Records + " records exported";
                    log.Info(response.Message);
                    response.Success = true;
                    return response;
                }
                else
                {
                    log.DebugFormat("No file selected, clearing bindings");
                    response.Success = true;
                    return response;
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "Unhandled error while attempting export of the address book: ";
                log.Error(errorMessage, ex);
                response.Message = errorMessage + ex.Message;
                response.Success = false;
                return response;
            }
            finally
            {
                log.DebugFormat("<<< {0}", "ExportAddressBook");
            }
        }

        /// <summary>
        /// Method Call to List Cover Pages
        /// </summary>
        public static List<P2FModels.CoverPage> ListCoverPages(bool excludeSystemCoverPages = false)
        {
            // Returns null rather than an empty list when nobody is logged in, so callers must
            // check for null.
            if (!GlobalData.HasLogin)
            {
                return null;
            }

            try
            {
                log.DebugFormat("Entering Procedure : {0}", "ListCoverPages");
                //Call the ListCoverPages webservice
                var request = new ListCoverPagesRequest();

                // The request carries only the user name plus the customer id saved at login, and
                // the access token is set on the client below.
                Authentication authentication = GetAuthentication();
                request.Authentication = authentication;
                request.CustomerId = GlobalData.CustomerID;

                AccountManagementWebservices accountManagementWebservices = new AccountManagementWebservices();
                accountManagementWebservices.Url = ConfigSettings.AccountManagementWebServiceUrl;
                accountManagementWebservices.AccessToken = GlobalData.AccessToken;

                var response = accountManagementWebservices.ListCoverPages(request);
                var listCoverPages = new List<P2FModels.CoverPage>();

                // The user's account cover-page default is reset before the call. After a failed
                // call it stays at 0 and an empty name.
                GlobalData.UserAccountDefault.UserAccountCoverPageId = 0;
                GlobalData.UserAccountDefault.UserAccountCoverPageName = string.Empty;

                // A failed response throws P2FLoginException with the service's code and message.
                // No catch exists, so it reaches the caller after the finally logs the exit.
                if (!response.Success)
                {
                    log.ErrorFormat("Unknow Error : Error code- {0} and Message- {1}",response.Code,response.Message);
                    throw new P2FModels.P2FLoginException(response.Code, response.Message);
                }

                // A null CoverPageList yields an empty list rather than an error.
                if (response.CoverPageList != null)
                {
                    foreach (CoverPageItem coverPage in response.CoverPageList)
                    {
                        // Only an OwnerType of exactly "System" is skipped, and only when
                        // excludeSystemCoverPages is true.
                        if (excludeSystemCoverPages && coverPage.OwnerType == "System") continue;

                        //Add each coverpage to the ui coverpage list
                        var currentCoverPage = new P2FModels.CoverPage()
                        {
                            CoverPageName = coverPage.Name,
                            CoverPageId = coverPage.CoverPageId,
                            OwnerType = coverPage.OwnerType
                        };
                        // The first kept page in server order becomes the account default. If that
                        // page's name is empty, the next page overwrites it. Pages "Zeta" then
                        // "Alpha" make "Zeta" the default even though the returned list starts
                        // with "Alpha".
                        if (string.IsNullOrEmpty(GlobalData.UserAccountDefault.UserAccountCoverPageName))
                        {
                            GlobalData.UserAccountDefault.UserAccountCoverPageId = coverPage.CoverPageId;
                            GlobalData.UserAccountDefault.UserAccountCoverPageName = coverPage.Name;
                        }
                        listCoverPages.Add(currentCoverPage);
                    }

                    log.Info("Cover pages added successfully");
                }

                // Pages are sorted by name only after the default was chosen.
                return listCoverPages.OrderBy(x => x.CoverPageName).ToList();
            }
            finally
            {
                log.DebugFormat("Exiting Procedure : {0}", "ListCoverPages");
            }
        }

        /// <summary>
        /// Returns the Outlook profile names under the current user's registry, or null when no
        /// candidate key exists.
        /// </summary>
        public static string[] GetProfileList()
        {
            List<string> outlook_reg_profile_locations = P2FModels.Utils.GetOutlookProfileLocations();

            RegistryKey regProfileList = null;

            // Candidate locations are tried in the order Utils returns them, and the first key
            // that opens wins.
            foreach (string reg_profile_location in outlook_reg_profile_locations)
            {
                regProfileList = Registry.CurrentUser.OpenSubKey(reg_profile_location);
                if (regProfileList != null) break;
            }

            // Keys that failed to open are null and need no disposal.
            if (regProfileList == null)
            {
                log.Info("Unable to load profiles registry");
                return null;
            }

            // The opened key is disposed after its subkey names, one per profile, are read.
            using (regProfileList)
            {
                return regProfileList.GetSubKeyNames();
            }
        }

        /// <summary>
        /// Has no exception handling. The returned string is whatever ValidateCredentials produces
        /// for the given service credentials.
        /// </summary>
        public static string ValidateWebPreferences(string ServiceUserName, string ServicePassword)
        {
            WebServiceMessage webMessage = new WebServiceMessage();
            webMessage.ServiceUserName = ServiceUserName;
            webMessage.ServicePassword = ServicePassword;
            return webMessage.ValidateCredentials();
        }

        /// <summary>
        /// Method Call to Get Transports.
        /// </summary>
        public static List<P2FModels.Transport> GetTransports()
        {
            List<P2FModels.Transport> transportTypes = new List<P2FModels.Transport>();

            // Outlook integration is offered, and listed first, only when the Outlook COM class is
            // registered. The other two transports are always offered.
            if (IsInstalledOutlook())
            {
                transportTypes.Add(new P2FModels.Transport(TransportType.OutlookIntegration.ToString(),
                    @"Outlook Integrated Email (sends fax using Outlook email without displaying user interface)"));
            }

            // Each transport is identified by its TransportType name, which is the enum member's
            // ToString.
            transportTypes.Add(new P2FModels.Transport(TransportType.DefaultClientEmail.ToString(),
                @"Other Desktop Email (sends fax using default email client displaying user interface for editing messages)"));
            transportTypes.Add(new P2FModels.Transport(TransportType.DirectSubmission.ToString(),
                @"Direct Submission (sends fax directly when email client is not preferred or available)"));

            return transportTypes;
        }

        /// <summary>
        /// Method Call to Check whetther Outlook is Installed
        /// </summary>
        public static bool IsInstalledOutlook()
        {
            try
            {
                log.InfoFormat("Checking whether Outlook is installed.");
                // GetTypeFromProgID returns null when the ProgID is not registered, which yields
                // false without any exception.
                return Type.GetTypeFromProgID("Outlook.Application") != null;

            }
            catch (Exception e)
            {
                log.Error("Error while checking outlook installation.", e);

                // One specific HResult is treated as "not installed". The HResult is compared as a
                // decimal string.
                if (e.HResult.ToString() == "-2147221164")
                {
                    return false;
                }
            }
            // Reached only after an exception whose HResult differs from the one above, so
            // unexpected errors report Outlook as installed.
            return true;
        }
    }
}
