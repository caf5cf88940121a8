/*
 * Tests that a remembered sign-in survives a simulated restart until the account is saved
 * unremembered, that a sender name change persists through a settings reload, and that choosing
 * Disable clears the notification address before Save. Each test instance points XDG_CONFIG_HOME
 * at its own temporary folder, and Restart wipes the login fields of the static GlobalData to
 * imitate a fresh process. Tests in the "AppData" collection run one after another, so they do not
 * race on the environment variable or on GlobalData.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using P2FDataAccess;
using P2FModels;
using Prism.Events;
using Print2Fax.Models;
using Print2Fax.Service;
using Print2Fax.ViewModels;
using Xunit;

namespace Print2Fax.Tests
{
    [Collection("AppData")]
    public class LoginAndSettingsTests : IClassFixture<FaxServerFixture>, IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own GUID-named folder.
        /// </summary>
        private readonly string appData = Path.Combine(Path.GetTempPath(), "p2f-appdata-" + Guid.NewGuid().ToString("N"));

        public LoginAndSettingsTests(FaxServerFixture server)
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
        }

        public void Dispose()
        {
            // The guard is needed because the folder only exists if something was written under
            // it.
            if (Directory.Exists(appData)) Directory.Delete(appData, true);
        }

        /// <summary>
        /// Clears the in-memory login state but leaves files on disk alone, so whatever
        /// CheckExistingLogin restores afterwards must come from what was saved.
        /// </summary>
        private static void Restart()
        {
            GlobalData.HasLogin = false;
            GlobalData.UserName = GlobalData.Password = GlobalData.AccessToken = string.Empty;
            GlobalData.CustomerID = 0;
            GlobalData.AccessTokenExpiresAt = default(DateTimeOffset);
        }

        [Fact]
        public async Task ARememberedSignInIsRestoredAtTheNextStartUntilSignOut()
        {
            // Set explicitly because GlobalData is static and an earlier test could have left it
            // changed.
            GlobalData.IsSSOLogin = false;
            var loginService = new LoginService(new EventAggregator());
            var mainWindow = new MainWindowViewModel(loginService);

            Assert.True(await loginService.ProcessLogin("demo", "demo123", true, mainWindow));
            Assert.Equal("demo", mainWindow.UserName);
            Assert.True(File.Exists(GlobalData.GetAccountFilePath("demo")));

            Restart();
            var nextStart = new LoginService(new EventAggregator());
            await nextStart.CheckExistingLogin();
            // Packing the four values into arrays checks them all in one assertion and shows every
            // mismatch at once.
            Assert.Equal(new object[] { true, "demo", 1001, "demo123" }, new object[] { GlobalData.HasLogin, GlobalData.UserName, GlobalData.CustomerID, GlobalData.Password });

            // Sign-out (LoginService.ProcessLogOut, which needs WPF) first saves the account unremembered.
            P2FDataAccessService.SaveCredentials(false);
            Restart();
            await new LoginService(new EventAggregator()).CheckExistingLogin();
            // Once the account is stored unremembered, the next start finds no login to restore.
            Assert.False(GlobalData.HasLogin);
        }

        [Fact]
        public void AChangedSenderNameIsSavedAndReadBackAfterARestart()
        {
            // The GUID keeps a value stored by an earlier run from making the test pass.
            string name = "Sender " + Guid.NewGuid().ToString("N");
            var settings = new SettingsViewModel();
            settings.Preferences.SenderName = name;

            settings.Save();
            // Settings.Default is reached by reflection, and Reload drops the in-memory values, so
            // the new view model has to read the persisted ones.
            var stored = (System.Configuration.ApplicationSettingsBase)typeof(SettingsViewModel).Assembly
                .GetType("Print2Fax.Properties.Settings").GetProperty("Default").GetValue(null);
            stored.Reload();

            Assert.Equal(name, new SettingsViewModel().Preferences.SenderName);
        }

        [Fact]
        public void ChoosingDisableShowsTheClearedNotificationAddressBeforeSave()
        {
            var settings = new SettingsViewModel();
            // Starting from None makes the switch to Disable a real change.
            settings.Preferences.AskForNotificationEmailAddress = EmailNotification.None.ToString();
            settings.Preferences.WebServiceNotifiationEmailAddress = "ann@example.com";
            string shownAddress = null;
            // Records the address at the moment Preferences is announced as changed, which is what
            // a bound view would show before Save.
            settings.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(SettingsViewModel.Preferences)) shownAddress = settings.Preferences.WebServiceNotifiationEmailAddress;
            };

            settings.AskForNotificationEmailAddress = EmailNotification.Disable.ToString();

            Assert.Equal(string.Empty, shownAddress);
        }
    }
}
