/*
 * Checks two things: that saved sign-in credentials read back from the account file with the
 * password encrypted, and that settings come from the test configuration and are written back when
 * changed. A module initializer reads the settings before any test runs. Each test instance points
 * the process's application-data folder at a new temporary folder through XDG_CONFIG_HOME and
 * deletes it on dispose. The AppData collection keeps these tests from running alongside other
 * classes that change the same variable.
 */
using System;
using System.Configuration;
using System.IO;
using P2FDataAccess;
using P2FModels;
using Xunit;

namespace Print2Fax.Tests
{
    internal static class SettingsWarmUp
    {
        /// <summary>
        /// Under Mono, System.Web takes over the configuration system at the first SOAP call, and
        /// appSettings read empty after it; the settings the tests use are read before any test runs.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void ReadSettings()
        {
            string company = ConfigSettings.CompanyName;
            int days = ConfigSettings.LogFileCapturingDays;
            string accountService = ConfigSettings.AccountManagementWebServiceUrl;
            string tokenEndPoint = ConfigSettings.ROPCEndPoint;
            string faxService = ConfigSettings.FaxWebServiceUrl;
            // Runs the fax proxy type's static constructor here, at module load, rather than at
            // its first use inside a test.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(BlueRibbonIP.C3FaxWS.C3FaxWSProxy.FaxWS).TypeHandle);
        }
    }

    /// <summary>
    /// xUnit runs the classes of one collection one after another; every class in AppData sets the
    /// process-wide XDG_CONFIG_HOME, so running them in parallel would mix their folders.
    /// </summary>
    [Collection("AppData")]
    public class AccountAndSettingsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder name.
        /// </summary>
        private readonly string appData = Path.Combine(Path.GetTempPath(), "p2f-appdata-" + Guid.NewGuid().ToString("N"));

        public AccountAndSettingsTests()
        {
            // On Unix, the application-data special folder is taken from XDG_CONFIG_HOME, so the
            // account files land under this temporary folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
        }

        public void Dispose()
        {
            // The folder exists only if the test wrote something, hence the check before the
            // recursive delete.
            if (Directory.Exists(appData)) Directory.Delete(appData, true);
        }

        [Fact]
        public void SavedCredentialsAreReadBackWithThePasswordEncrypted()
        {
            GlobalData.UserName = "ann";
            GlobalData.Password = "s3cret";
            GlobalData.CustomerID = 42;
            GlobalData.AccessToken = "token";
            GlobalData.IsSSOLogin = false;

            P2FDataAccessService.SaveCredentials(true);

            // SaveCredentials places the file where GetAccountFilePath("ann") says, so the test
            // reads it from that same path.
            var row = LocalXMLService.ReadUserAccountDataSet(GlobalData.GetAccountFilePath("ann"))[0];
            Assert.Equal(new object[] { "ann", 42, true }, new object[] { row.Username, row.CustomerId, row.Session });
            Assert.NotEqual("s3cret", row.Password);
            // A decrypt with the same key as the save is the only way back to the plain password.
            Assert.Equal("s3cret", Cryptography.Decrypt(row.Password, "<encryption-key>"));

            // Saving with false keeps ann's row but stores an empty password.
            P2FDataAccessService.SaveCredentials(false);
            Assert.Equal("", LocalXMLService.ReadUserAccountDataSet(GlobalData.GetAccountFilePath("ann"))[0].Password);
        }

        [Fact]
        public void SettingsComeFromTheConfigAndAChangedOneIsWrittenBack()
        {
            Assert.Equal("Test Company", ConfigSettings.CompanyName);
            Assert.Equal(12, ConfigSettings.LogFileCapturingDays);
            Assert.Equal(300, ConfigSettings.AccessTokenThreshold);

            string profile = "Profile " + Guid.NewGuid().ToString("N");
            // A fresh random profile name keeps a value left by an earlier run from passing the
            // check.
            ConfigSettings.MAPIProfile = profile;

            // The configuration is reopened from disk, so the assert sees only what the setter
            // wrote to the file.
            var saved = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            Assert.Equal(profile, saved.AppSettings.Settings["MAPIProfile"].Value);
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The compiler recognises this attribute by its name and namespace, so declaring it here
    /// enables module initializers on frameworks that do not ship it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
