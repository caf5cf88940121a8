/*
 * Starts FaxServer.Server once for all the tests in the class, on the port taken from the
 * account-service URL in the settings; it serves sign-in, account and fax requests and writes each
 * accepted fax job into a temporary outbox. The tests get a token from the password grant and send
 * faxes as WebServiceMessage objects. They check what lands in the outbox, the account defaults
 * and cover pages filled after login, and the errors for wrong credentials or an invalid token.
 * GlobalData carries the token and account state between calls, which is why the tests run in the
 * AppData collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using P2FDataAccess;
using P2FModels;
using Xunit;

namespace Print2Fax.Tests
{
    /// <summary>
    /// Starts the stand-in fax and account server for the tests on the loopback port the
    /// settings name.
    /// </summary>
    public class FaxServerFixture : IDisposable
    {
        /// <summary>
        /// Scheme, host and port of the account-service URL plus a trailing slash; the fax endpoint
        /// is built by adding "c3faxws".
        /// </summary>
        public readonly string BaseUrl;
        public readonly string Outbox = Path.Combine(Path.GetTempPath(), "p2f-outbox-" + Guid.NewGuid().ToString("N"));
        private readonly FaxServer.Server server;

        public FaxServerFixture()
        {
            // The port is the one the services' settings in App.config name.
            BaseUrl = new Uri(ConfigSettings.AccountManagementWebServiceUrl).GetLeftPart(UriPartial.Authority) + "/";
            // The server's accounts come from users.xml in the test output folder.
            server = new FaxServer.Server(new Uri(BaseUrl).Port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users.xml"), Outbox);
            server.Start();
        }

        /// <summary>
        /// A token from the password grant, as the program's GenericLoginService requests it.
        /// </summary>
        public string RequestToken(string user, string password)
        {
            // Blocks on the async login; the token is read from GlobalData, where the login stores
            // it.
            new Print2Fax.Service.GenericLoginService(new Prism.Events.EventAggregator(), null).AuthenticateAndGetAccessToken(user, password).Wait();
            return GlobalData.AccessToken;
        }

        public void Dispose()
        {
            server.Dispose();
            if (Directory.Exists(Outbox)) Directory.Delete(Outbox, true);
        }
    }

    /// <summary>
    /// IClassFixture makes xUnit build one FaxServerFixture for the whole class and pass it to
    /// every test instance.
    /// </summary>
    [Collection("AppData")]
    public class FaxServerTests : IClassFixture<FaxServerFixture>, IDisposable
    {
        private readonly FaxServerFixture server;
        private readonly string documents = Path.Combine(Path.GetTempPath(), "p2f-docs-" + Guid.NewGuid().ToString("N"));

        public FaxServerTests(FaxServerFixture server)
        {
            this.server = server;
            Directory.CreateDirectory(documents);
        }

        public void Dispose()
        {
            Directory.Delete(documents, true);
        }

        /// <summary>
        /// Every call rewrites the same two files in the documents folder, so each message sends
        /// identical content.
        /// </summary>
        private WebServiceMessage NewMessage(string serviceLocation, string token, string faxNumber)
        {
            var message = new WebServiceMessage
            {
                ServiceLocation = serviceLocation, AccessToken = token, Header = "reg-1",
                ServiceUserName = "demo", ServicePassword = "demo123",
                SenderName = "Dana Moss", RecipientName = "Bob Ray", FaxNumber = faxNumber
            };
            File.WriteAllBytes(Path.Combine(documents, "page.tif"), new byte[] { 0x49, 0x49, 0x2A, 0x00, 1, 2, 3 });
            File.WriteAllBytes(Path.Combine(documents, "letter.pdf"), Encoding.ASCII.GetBytes("%PDF-1.4 letter"));
            message.FileList.Add(Path.Combine(documents, "page.tif"));
            message.FileList.Add(Path.Combine(documents, "letter.pdf"));
            return message;
        }

        [Fact]
        public void EachRecipientsFaxIsAJobWithBothFilesKeptByteForByte()
        {
            string token = server.RequestToken("demo", "demo123");
            var jobIds = new System.Collections.Generic.List<string>();

            // As SendingFaxViewModel does: one message a recipient.
            foreach (string faxNumber in new[] { "15551234567", "15557654321" })
            {
                var message = NewMessage(server.BaseUrl + "c3faxws", token, faxNumber);
                Assert.True(message.Send());

                // The server writes each job into a folder named after its job id.
                string jobFolder = Path.Combine(server.Outbox, message.JobIdList.Single());
                Assert.Contains(faxNumber, File.ReadAllText(Path.Combine(jobFolder, "job.xml")));
                // Each file is stored as fileN with the numeric FileType value as its extension, N
                // being its place in FileList, so page.tif becomes file1 and letter.pdf file2.
                Assert.Equal(File.ReadAllBytes(Path.Combine(documents, "page.tif")), File.ReadAllBytes(Path.Combine(jobFolder, "file1." + (int)FileType.TiffG3)));
                Assert.Equal(File.ReadAllBytes(Path.Combine(documents, "letter.pdf")), File.ReadAllBytes(Path.Combine(jobFolder, "file2." + (int)FileType.Pdf)));
                jobIds.Add(message.JobIdList.Single());
            }

            // The two sends produced two different job ids.
            Assert.Equal(2, jobIds.Distinct().Count());
        }

        [Fact]
        public void LoginFillsTheAccountDefaultsAndListsTheCoverPages()
        {
            GlobalData.AccessToken = server.RequestToken("demo", "demo123");

            // Login uses the token already placed in GlobalData and fills GlobalData.CustomerID
            // and UserAccountDefault.
            Assert.True(P2FDataAccessService.Login("demo", "demo123"));

            Assert.Equal(1001, GlobalData.CustomerID);
            var account = GlobalData.UserAccountDefault;
            Assert.Equal(new[] { "Dana Moss", "Demo Ltd", "15550001000", "2", "Demo Cover" },
                new[] { account.SenderName, account.SenderCompany, account.SenderFax, account.ServerDefaultCoverPageID, account.ServerDefaultCoverPageName });

            // Listing cover pages also sets the account's UserAccountCoverPageName, so that value
            // depends on which listing ran last; these asserts must stay in this order.
            Assert.Equal(new[] { "Demo Cover", "Standard" }, P2FDataAccessService.ListCoverPages().Select(c => c.CoverPageName));
            Assert.Equal("Standard", account.UserAccountCoverPageName);
            Assert.Equal(new[] { "Demo Cover" }, P2FDataAccessService.ListCoverPages(true).Select(c => c.CoverPageName));
            Assert.Equal("Demo Cover", account.UserAccountCoverPageName);
        }

        [Fact]
        public async System.Threading.Tasks.Task ThePasswordGrantFillsGlobalDataAndAWrongPasswordIsInvalidCredentials()
        {
            var login = new Print2Fax.Service.GenericLoginService(new Prism.Events.EventAggregator(), null);

            Assert.True(await login.AuthenticateAndGetAccessToken("demo", "demo123"));
            Assert.Equal(new object[] { "demo", 1001, true }, new object[] { GlobalData.UserName, GlobalData.CustomerID, GlobalData.HasLogin });
            // The new token's expiry is more than 59 minutes ahead, which means at least an hour
            // of validity.
            Assert.True(GlobalData.AccessTokenExpiresAt > DateTimeOffset.Now.AddMinutes(59));

            // The token is the one the fax service takes.
            var message = NewMessage(server.BaseUrl + "c3faxws", GlobalData.AccessToken, "15551234567");
            Assert.True(message.Send());

            // A wrong password throws P2FLoginException carrying the HTTP status 400 as its error
            // code.
            var error = await Assert.ThrowsAsync<P2FLoginException>(() => login.AuthenticateAndGetAccessToken("demo", "wrong"));
            Assert.Equal((int)HttpStatusCode.BadRequest, error.ErrorCode);
        }

        [Fact]
        public void WrongCredentialsFailTheLoginAndTheWebPreferences()
        {
            Assert.False(P2FDataAccessService.Login("demo", "wrong"));
            Assert.Equal("Invalid user name or password", P2FDataAccessService.ValidateWebPreferences("demo", "wrong"));
            // ValidateWebPreferences returns "success" or an error message string.
            Assert.Equal("success", P2FDataAccessService.ValidateWebPreferences("demo", "demo123"));
            // An account that sees only the one system cover page.
            Assert.Equal("success", P2FDataAccessService.ValidateWebPreferences("solo", "solo123"));
        }

        [Fact]
        public void ARejectedSendLeavesTheServersError()
        {
            var message = NewMessage(server.BaseUrl + "c3faxws", "not-a-token", "15551234567");

            // Send throws for an invalid token, and the exception carries the server's numeric
            // code while LastError keeps its text.
            var error = Assert.Throws<P2FLoginException>(() => message.Send());
            Assert.Equal(-10222, error.ErrorCode);
            Assert.Contains("Access token is not valid", message.LastError);
        }
    }
}
