using System;
using System.Collections.Generic;
using System.IO;
using DorroVo;
using P2FModels;

namespace P2FDataAccess
{
    /// <summary>
    /// State shared across the program: the signed-in user and token, account defaults, the
    /// contact providers in use and the fax being prepared.
    /// </summary>
    public static class GlobalData
    {
        public static string UserName { get; set; }
        public static string Password { get; set; }
        public static int CustomerID { get; set; }
        public static bool HasLogin { get; set; }
        public static bool IsFirstLogin { get; set; }
        public static bool IsSSOLogin { get; set; }
        public static string AccessToken { get; set; }
        public static string RefreshToken { get; set; }
        public static int AccessTokenExpiresIn { get; set; }
        public static DateTimeOffset AccessTokenExpiresAt { get; set; }

        public static UserAccountDefault UserAccountDefault { get; set; } = new UserAccountDefault();
        public static CoverPage DefaultUserCoverPage { get; set; }
        public static List<CoverPage> ListCoverPages { get; set; } = new List<CoverPage>();
        public static string DefaultAddressBookName { get; set; }

        public static ExchangeContactProvider ExchangeProvider { get; set; }
        public static Office365ContactProvider Office365Provider { get; set; }
        public static OutLookContactProvider OutLookProvider { get; set; }
        public static List<OutlookExchangeCredential> OutlookExchangeAddressBookCredentailsInfo { get; set; } = new List<OutlookExchangeCredential>();
        public static Response OutLookProfiles { get; set; } = new Response();

        public static OptionsModel OptionsModel { get; set; } = new OptionsModel();
        public static bool IsCheckReferenceId { get; set; }
        public static string EmailNotifications { get; set; }
        public static List<P2FModels.Contact> SendingFaxRecipients { get; set; } = new List<P2FModels.Contact>();
        public static List<TIFModel> Documents { get; set; } = new List<TIFModel>();
        public static List<AddressBook> AddressBooks { get; set; } = new List<AddressBook>();

        public static bool IsApplicationLoaded { get; set; }
        public static object MainWindowViewModel { get; set; }
        public static object AddAddressBookViewModel { get; set; }

        /// <summary>
        /// Reads the address books again, as after a login.
        /// </summary>
        public static void ReloadAddressBookLists()
        {
            AddressBooks = P2FDataAccessService.GetAddressBooks().AddressBooks ?? new List<AddressBook>();
        }

        /// <summary>
        /// The folder of the saved account files, with a trailing separator.
        /// </summary>
        public static string GetAccountPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Print2Fax") + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// The saved account file of a user, Print2fax_&lt;user&gt;.xml in the account folder.
        /// </summary>
        public static string GetAccountFilePath(string userName)
        {
            return GetAccountPath() + "Print2fax_" + userName + ".xml";
        }
    }

    /// <summary>
    /// Sender details and cover pages of the signed-in account, as the account service returns them.
    /// </summary>
    public class UserAccountDefault
    {
        public string ServerDefaultCoverPageID { get; set; }
        public string ServerDefaultCoverPageName { get; set; }
        public string SenderCompany { get; set; }
        public string SenderName { get; set; }
        public string SenderFax { get; set; }
        public string SenderPhone { get; set; }
        public int UserAccountCoverPageId { get; set; }
        public string UserAccountCoverPageName { get; set; }
    }
}
