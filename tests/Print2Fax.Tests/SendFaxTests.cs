/*
 * Tests the fax-sending flow against a FaxServerFixture. A printed job (TIFF pages, a .grp file
 * and recipient .txt files) is captured from a spool folder into GlobalData.Documents and the main
 * window's recipients. BuildMessages then turns it into one message per recipient, and each send
 * is checked through the job.xml and files the server wrote to its outbox. Other tests cover
 * options that reach the stored job, recipient validation, and the country-code check.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using BiPrnDrvLib;
using P2FDataAccess;
using P2FModels;
using Prism.Events;
using Print2Fax.Service;
using Print2Fax.ViewModels;
using Xunit;

namespace Print2Fax.Tests
{
    /// <summary>
    /// Shares the "AppData" collection so these tests never run alongside others that touch the
    /// static GlobalData.
    /// </summary>
    [Collection("AppData")]
    public class SendFaxTests : IClassFixture<FaxServerFixture>, IDisposable
    {
        private readonly FaxServerFixture server;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "p2f-print-" + Guid.NewGuid().ToString("N"));
        private readonly MainWindowViewModel mainWindow = new MainWindowViewModel(new LoginService(new EventAggregator()));

        public SendFaxTests(FaxServerFixture server)
        {
            this.server = server;
            Directory.CreateDirectory(folder);
            // GlobalData is static, so documents, options and notification addresses are reset
            // before every test.
            GlobalData.Documents.Clear();
            GlobalData.OptionsModel = new OptionsModel();
            GlobalData.EmailNotifications = null;
            server.RequestToken("demo", "demo123");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string Page(string directory, string name)
        {
            string path = Path.Combine(directory, name);
            // The last two bytes are the name's length and its fifth character. For "page1.tif"
            // and "page2.tif" the length is 9 in both, and the final byte is '1' or '2', so the
            // two pages differ in content.
            File.WriteAllBytes(path, new byte[] { 0x49, 0x49, 0x2A, 0x00, (byte)name.Length, (byte)name[4] });
            return path;
        }

        private static XElement SentJob(FaxServerFixture server, IMessage message)
        {
            // Single() also asserts that the message produced exactly one job id.
            return XElement.Load(Path.Combine(server.Outbox, message.JobIdList.Single(), "job.xml"));
        }

        private static string Field(XElement job, string name)
        {
            // Matches the local name so namespaces don't matter; First throws if the element is
            // missing, which fails the test.
            return job.Descendants().First(e => e.Name.LocalName == name).Value;
        }

        [Fact]
        public void APrintedJobIsSentToEachRecipientOfItsGrpFileWithBothPages()
        {
            // The job is assembled outside the spool and moved in whole at 164, so the capture
            // sees it already complete.
            string spool = Path.Combine(folder, "spool"), job = Path.Combine(folder, "job");
            Directory.CreateDirectory(job);
            Page(job, "page1.tif");
            Page(job, "page2.tif");
            File.WriteAllText(Path.Combine(job, "job.grp"), "");
            File.WriteAllText(Path.Combine(job, "job0001.txt"), "[RecipientData]\nTokens=%{RecptName:Ann Lee}%{Company:Acme}%{FaxNumber:15551230001}\nRecipient First Page=1\nRecipient Last Page=2\n");
            // The last token is cut off: the ones before it still count.
            File.WriteAllText(Path.Combine(job, "job0002.txt"), "[RecipientData]\nTokens=%{RecptName:Bob Ray}%{FaxNumber:15551230002}%{Company:Ray\nRecipient First Page=1\nRecipient Last Page=2\n");

            var capture = new BiPrnDrv(spool);
            var captured = new ManualResetEventSlim();
            capture.JobCaptured += (pages, grpFile) => { mainWindow.AddPrintJob(pages, grpFile); captured.Set(); };
            Directory.Move(job, Path.Combine(spool, "job"));
            // Waits up to ten seconds for the handler; a timeout returns false and fails the test.
            Assert.True(captured.Wait(10000));
            capture.StopCapture();

            Assert.Equal(2, GlobalData.Documents.Count);
            // Bob Ray's company is empty because only his cut-off Company token was dropped.
            Assert.Equal(new[] { "Ann Lee|Acme|15551230001", "Bob Ray||15551230002" }, mainWindow.Recipients.Select(r => r.Name + "|" + r.Company + "|" + r.Faxnumber));

            var messages = mainWindow.BuildMessages();
            Assert.Equal(2, messages.Count);
            foreach (IMessage message in messages)
            {
                Assert.True(message.Send());
                Assert.Equal(message.FaxNumber, Field(SentJob(server, message), "RecipFaxNumber"));
                string sent = Path.Combine(server.Outbox, message.JobIdList.Single());
                // file1 and file2 must match Documents[0] and [1] byte for byte, so page order is
                // kept; the file extension is the numeric value of FileType.TiffG3.
                Assert.Equal(File.ReadAllBytes(GlobalData.Documents[0].TIFPath), File.ReadAllBytes(Path.Combine(sent, "file1." + (int)FileType.TiffG3)));
                Assert.Equal(File.ReadAllBytes(GlobalData.Documents[1].TIFPath), File.ReadAllBytes(Path.Combine(sent, "file2." + (int)FileType.TiffG3)));
            }

            Assert.Equal(new[] { "Ann Lee", "Bob Ray" }, GlobalData.SendingFaxRecipients.Select(r => r.Name));

            // As Exit does after the send: the captured pages are deleted.
            string[] capturedPages = GlobalData.Documents.Select(d => d.TIFPath).ToArray();
            // The paths were collected first so they can still be checked once the controls are
            // cleared.
            mainWindow.ClearControls(true);
            Assert.False(capturedPages.Any(File.Exists));
        }

        [Fact]
        public void TheReferenceCodeDelayedTimeAndNotificationAddressReachTheStoredJob()
        {
            GlobalData.Documents.Add(new TIFModel { TIFPath = Page(folder, "page1.tif") });
            mainWindow.Recipients.Add(new Contact { Name = "Ann Lee", Faxnumber = "15551230001" });
            // Two hours ahead keeps the scheduled time in the future.
            DateTime later = DateTime.Now.AddHours(2);
            GlobalData.OptionsModel = new OptionsModel { ReferenceId = "REF-7", DelaySendEnabled = true, ScheduledDateTime = later };
            GlobalData.EmailNotifications = "ann@example.com";

            IMessage message = mainWindow.BuildMessages().Single();
            // If the send fails, the message history becomes the failure text.
            Assert.True(message.Send(), string.Join("\n", message.History));

            XElement job = SentJob(server, message);
            Assert.Equal("REF-7", Field(job, "ReferenceId"));
            // The job stores the enum's integer value, so the test compares it as a string.
            Assert.Equal(((int)JobScheduleStartType.Scheduled).ToString(), Field(job, "JobScheduleStartType"));
            // The "o" round-trip format must match the stored start date exactly.
            Assert.Equal(later.ToString("o"), Field(job, "JobScheduleStartDate"));
            Assert.Equal("ann@example.com", Field(job, "NotifyDestination"));
        }

        [Fact]
        public void AFaxNeedsRecipientsWithFaxNumbersAndTenDigitsLackTheCountryCode()
        {
            Assert.Equal("Please add a recipient", mainWindow.CheckRecipients());
            mainWindow.Recipients.Add(new Contact { Name = "Ann Lee", Faxnumber = "5551230001" });
            Assert.Null(mainWindow.CheckRecipients());
            mainWindow.Recipients.Add(new Contact { Name = "Bob Ray" });
            Assert.Equal("Please enter the fax number of Bob Ray", mainWindow.CheckRecipients());

            // Ten digits gives true, while eleven and nine digits both give false.
            Assert.True(MainWindowViewModel.LacksCountryCode("5551230001"));
            Assert.False(MainWindowViewModel.LacksCountryCode("15551230001"));
            Assert.False(MainWindowViewModel.LacksCountryCode("155512300"));
        }
    }
}
