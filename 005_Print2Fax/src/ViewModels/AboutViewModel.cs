using log4net;
using Print2Fax.Helpers;
using Print2Fax.Models;
using Print2Fax.Views;
using Prism.Commands;
using Prism.Mvvm;
using P2FDataAccess;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;

namespace Print2Fax.ViewModels
{
    public class AboutViewModel : BindableBase
    {
        readonly private Prism.Events.IEventAggregator _eventAggregator;
        /// <summary>
        /// A single static logger shared by every instance of this view model.
        /// </summary>
        private static ILog log = LogManager.GetLogger(typeof(AboutViewModel));
        /// <summary>
        /// Backing field for AboutContent; it is filled by Initialize during construction.
        /// </summary>
        private AboutModel aboutContent;

        public AboutViewModel(Prism.Events.IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // The commands are created before Initialize runs, so both exist even if building the
            // content fails.
            LicenceAgreementCommand = new DelegateCommand<Window>(RaiseLicenceAgreementCommand);
            TechSupportAssistanceCommand = new DelegateCommand<Window>(RaiseTechSupportAssistanceCommand);
            Initialize();
        }

        public string AboutLogo
        {
            get
            {
                // Read from ConfigSettings on every get, with no change notification, so a later
                // config change is not pushed to bindings.
                return ConfigSettings.AboutLogo;
            }
        }

        public string AboutText
        {
            get
            {
                return ConfigSettings.AboutText;
            }
        }

        public AboutModel AboutContent
        {
            get { return aboutContent; }
            // SetProperty raises PropertyChanged only when a different AboutModel instance is
            // assigned.
            set { SetProperty(ref aboutContent, value); }
        }

        /// <summary>
        /// Property that returns the branded version of the product.
        /// </summary>
        public bool IsBranded
        {
            get { return ConfigSettings.IsBranded; }
        }

        public string EmailIdForTechnicalSupport
        {
            get { return ConfigSettings.EmailIdForTechnicalSupport; }
        }

        public DelegateCommand<Window> LicenceAgreementCommand
        {
            get; set;
        }

        public DelegateCommand<Window> TechSupportAssistanceCommand
        {
            get; set;
        }

        /// <summary>
        /// Initializes the copyright and version content.
        /// </summary>
        void Initialize()
        {
            log.InfoFormat("Initializing the values.");
            AboutModel aboutModel = new AboutModel();
            aboutModel.CopyRightLabel = GetCopyRightContent();
            aboutModel.ProductVersionLabel = string.Format("Version {0}", ConfigSettings.AssemblyVersion);
            // Assigning the finished model in one step raises a single change notification instead
            // of one per label.
            AboutContent = aboutModel;
        }

        private string GetCopyRightContent()
        {
            // When IsBranded is true, a space and the company name are added after the current
            // year; otherwise the year is followed directly by the period.
            return string.Format("A {0} Product.\n\n©2008-{1}{2}. All Rights Reserved.", ConfigSettings.CompanyName, DateTime.Now.Year,
                IsBranded ? " " + ConfigSettings.CompanyName : string.Empty);
        }

        private void RaiseLicenceAgreementCommand(Window win)
        {
            try
            {
                log.InfoFormat("Opening license agreement window.");
                LicenseAgrement license = new LicenseAgrement();
                license.ResizeMode = ResizeMode.NoResize;
                // Setting Owner to the window passed as the command parameter keeps the license
                // window on top of the About window.
                license.Owner = win;
                // Exceptions from creating or showing the window are logged by the catch and not
                // shown to the user.
                license.ShowDialogWindow(false);
            }
            catch (Exception ex)
            {
                log.Error("Error opening License window.");
                log.Error("Error Info : ", ex);
            }
        }

        /// <summary>
        /// To handle Technical Assist request.
        /// </summary>
        /// <param name="win"></param>
        private void RaiseTechSupportAssistanceCommand(Window win)
        {
            // Uses the WinForms wait cursor; it is reset after the try/catch, so both the success
            // and failure paths restore it.
            Cursor.Current = Cursors.WaitCursor;
            // Declared outside the try so the catch can delete the same folder.
            string TempConfigLogFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Print2Fax\\Support\\Processing";
            try
            {
                log.Info("Technical Assistance command Invoked");
                string appDatafilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Print2Fax\\";
                // The app config is looked up next to the executing assembly, not in the
                // application data folder.
                string baseDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                //Copy to temp directory for zipping
                if (Directory.Exists(TempConfigLogFolder))
                    Directory.Delete(TempConfigLogFolder, true);
                Directory.CreateDirectory(TempConfigLogFolder);

                if (Directory.Exists(baseDirectory))
                {
                    log.Info("Technical Assistance Command- AppConfig file capturing starts");
                    Directory.CreateDirectory(TempConfigLogFolder + "\\AppConfig");
                    // Only the base directory's existence is checked. If the config file is
                    // missing, configFiles[0] throws and the catch removes the whole processing
                    // folder, so no package is built.
                    string[] configFiles = Directory.GetFiles(baseDirectory, "Print2Fax.exe.config");
                    string destFile = Path.Combine((TempConfigLogFolder + "\\AppConfig\\"), "Print2Fax.exe.config");
                    // The copy overwrites the destination file if it already exists.
                    File.Copy(configFiles[0], destFile, true);
                    log.Info("Technical Assistance Command- AppConfig file capturing End");
                }

                if (Directory.Exists(appDatafilePath))
                {
                    // GetDirectories with a pattern searches only the immediate subfolders of the
                    // application data folder; only the first match of each kind is used below.
                    string[] LogFolders = Directory.GetDirectories(appDatafilePath, "Logs");
                    string[] RegFolders = Directory.GetDirectories(appDatafilePath, "Registration");
                    string[] UserConfigFolders = Directory.GetDirectories(appDatafilePath, "Print2Fax*");

                    // ProductVersion names the per-version subfolders looked up under Registration
                    // and the user-config folder.
                    FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

                    if (LogFolders.Length != 0)
                    {
                        log.Info("Technical Assistance Command- Log file capturing starts");
                        string[] LogFiles = Directory.GetFiles(LogFolders[0]);
                        // An empty Logs folder is skipped altogether, so no Logs folder is
                        // created in the package for it.
                        if (LogFiles.Length > 0)
                        {
                            // The cutoff is midnight today minus LogFileCapturingDays; with a
                            // value of 7, a log dated exactly seven days ago fails the strict
                            // comparison below and is skipped.
                            DateTime date = DateTime.Today.AddDays(-ConfigSettings.LogFileCapturingDays);
                            Directory.CreateDirectory(TempConfigLogFolder + "\\Logs");
                            foreach (var LogFile in LogFiles)
                            {
                                System.IO.FileInfo info = new System.IO.FileInfo(LogFile);
                                string name = info.Name;
                                // The date is taken from the second space-separated token of the
                                // file name, up to its first dot. A name with more spaces still
                                // uses only that token.
                                string[] fileSplit = name.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                                if (fileSplit.Length > 1)
                                {
                                    string[] Logdate = fileSplit[1].Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);

                                    // A token that Convert.ToDateTime cannot parse throws, and the
                                    // catch then removes the whole processing folder.
                                    if (Convert.ToDateTime(Logdate[0]) > date)
                                    {
                                        string destFile = Path.Combine(TempConfigLogFolder + "\\Logs\\", name);
                                        File.Copy(LogFile, destFile, true);
                                    }
                                }
                                else if (fileSplit.Length == 1)
                                {
                                    string destFile = Path.Combine(TempConfigLogFolder + "\\Logs\\", name);
                                    File.Copy(LogFile, destFile, true);
                                }
                            }
                        }
                        log.Info("Technical Assistance Command- Log file capturing End");
                    }
                    if (RegFolders.Length != 0)
                    {
                        log.Info("Technical Assistance Command- Registration file capturing starts");
                        // Only a folder named exactly after the running product version is
                        // captured. Registration data for other versions is ignored.
                        var regVersionFolders = Directory.GetDirectories(RegFolders[0], versionInfo.ProductVersion);
                        if (regVersionFolders.Length != 0)
                        {
                            Directory.CreateDirectory(TempConfigLogFolder + "\\Registration\\" + versionInfo.ProductVersion);
                            string[] RegFiles = Directory.GetFiles(regVersionFolders[0]);
                            // Only the first file in the version folder is copied; an empty folder
                            // makes RegFiles[0] throw into the catch.
                            System.IO.FileInfo info = new System.IO.FileInfo(RegFiles[0]);
                            string name = info.Name;
                            string destFile = Path.Combine(TempConfigLogFolder + "\\Registration\\" + versionInfo.ProductVersion, name);
                            File.Copy(RegFiles[0], destFile, true);
                        }
                        log.Info("Technical Assistance Command- Registration file capturing End");
                    }
                    if (UserConfigFolders.Length != 0)
                    {
                        log.Info("Technical Assistance Command- UserConfig file capturing starts");
                        var UserVersionFolders = Directory.GetDirectories(UserConfigFolders[0], versionInfo.ProductVersion);
                        if (UserVersionFolders.Length != 0)
                        {
                            // The captured folder keeps the user-config folder's own name, with
                            // the version folder nested under it.
                            Directory.CreateDirectory(TempConfigLogFolder + "\\" + new DirectoryInfo(UserConfigFolders[0]).Name + "\\" + versionInfo.ProductVersion);
                            string[] ConfigFiles = Directory.GetFiles(UserVersionFolders[0]);
                            // As with registration, only the first file is taken, and an empty
                            // version folder throws.
                            System.IO.FileInfo info = new System.IO.FileInfo(ConfigFiles[0]);
                            string name = info.Name;
                            string destFile = Path.Combine(TempConfigLogFolder + "\\" + new DirectoryInfo(UserConfigFolders[0]).Name + "\\" + versionInfo.ProductVersion, name);
                            File.Copy(ConfigFiles[0], destFile, true);
                        }
                        log.Info("Technical Assistance Command- UserConfig file capturing End");
                    }
                }

                string currentDate = DateTime.Today.ToString("yyyy-MM-dd");
                // One zip per day: a second request on the same day replaces the earlier zip
                // through the delete below.
                string zippedfilepath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Print2Fax\\Support\\" + "Support " + currentDate + ".zip";

                //Only build the package when more than one folder was captured.
                string[] SupportFolders = Directory.GetDirectories(TempConfigLogFolder);
                // With only AppConfig captured, nothing is zipped and no message is shown. The
                // processing folder stays until the next request clears it.
                if (SupportFolders.Length > 1)
                {
                    if (File.Exists(zippedfilepath))
                    {
                        // The existing file must be removed first because
                        // ZipFile.CreateFromDirectory throws when the destination already exists.
                        File.Delete(zippedfilepath);
                    }

                    // The zip is written one level above the processing folder, so the archive
                    // never includes itself.
                    ZipFile.CreateFromDirectory(TempConfigLogFolder, zippedfilepath);
                    // The processing folder is removed once the zip exists, leaving only the zip
                    // in the Support folder.
                    Directory.Delete(TempConfigLogFolder, true);

                    // Show the zip location when no support e-mail applies, otherwise open the e-mail client.
                    if (!IsBranded && string.IsNullOrEmpty(ConfigSettings.EmailIdForTechnicalSupport))
                    {
                        string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Print2Fax\\Support";
                        Messages.ShowInformationMessageWithHyperlink("For assistance, please reference the zip file at the following location.", zippedfilepath, path);
                    }
                    else
                    {
                        log.Info("Technical Assistance Command- Invoking the email client to send the Zipped file");
                        SendFileTo.MAPI mail = new SendFileTo.MAPI();
                        mail.AddAttachment(zippedfilepath);
                        mail.AddRecipientTo(ConfigSettings.EmailIdForTechnicalSupport);
                        // The second argument pre-fills the message body for the user to replace.
                        int res = mail.SendMailPopup(ConfigSettings.SubjectForTechnicalSupport, "Enter a description of your issue here...");
                        // Any non-zero result from SendMailPopup falls back to showing the zip
                        // location, with wording chosen by IsBranded.
                        if (res != 0)
                        {
                            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Print2Fax\\Support";
                            string message = "";
                            if (IsBranded)
                            {
                                message = "Please contact Premium Support for assistance. The support assistance package has been placed in a zip file at the following location.";
                            }
                            else
                            {
                                message = "The support assistance package has been placed in a zip file at the following location.";
                            }
                            Messages.ShowInformationMessageWithHyperlink(message, zippedfilepath, path);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The processing folder is cleaned up on failure so that no partial package is
                // left, and the user is told. A zip written before the failure stays where it is.
                log.Error("AboutViewModel : Exception occurred while processing the Technical Assistance request", ex);
                // The zip is written before the processing folder is deleted, so this check also
                // covers failures that happen after zipping.
                if (Directory.Exists(TempConfigLogFolder))
                    Directory.Delete(TempConfigLogFolder, true);
                Messages.ShowErrorMessage("The support assistance package could not be created: " + ex.Message);
            }
            log.Info("Technical Assistance command End");
            // Restored here rather than in a finally block; it runs after both the success path
            // and the handled catch path.
            Cursor.Current = Cursors.Default;
        }
    }
}
