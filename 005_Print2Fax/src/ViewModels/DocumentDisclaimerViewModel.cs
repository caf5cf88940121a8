/*
 * Supplies HTML disclaimer text to a Telerik rich text box and records whether the user agreed.
 * The view runs OnLoadWindowCommand with its RadRichTextBox once loaded, and OnLoaded builds the
 * HTML from EmailNotificationSetting and EmailAddress. Those two values must therefore be set
 * before the window loads. AgreeCommand sets the child window's UserDialogResult to Yes before
 * closing it, while CancelCommand closes without touching the result, so callers tell agreement
 * from dismissal by reading UserDialogResult.
 */
namespace Print2Fax.ViewModels
{
    using log4net;
    using P2FChildWindow;
    using P2FModels;
    using Prism.Commands;
    using Prism.Mvvm;
    using Telerik.Windows.Controls;
    using Telerik.Windows.Documents.FormatProviders.Html;

    public class DocumentDisclaimerViewModel : BindableBase
    {
        /// <summary>
        /// Compared as a string against EmailNotification.Yes.ToString() to choose the disclaimer
        /// variant. Assigning it raises no change notification, so it only matters at the moment
        /// the content is generated.
        /// </summary>
        public string EmailNotificationSetting
        {
            get { return this.emailNotificationSetting; }
            set { this.emailNotificationSetting = value; }
        }

        /// <summary>
        /// Fills every {0} placeholder of the notification variant and is ignored by the other
        /// variant.
        /// </summary>
        public string EmailAddress
        {
            get { return this.emailAddress; }
            set { this.emailAddress = value; }
        }

        /// <summary>
        /// Raises change notification, but OnLoaded takes its HTML from GetDisclaimerContent rather
        /// than from this property.
        /// </summary>
        public string DisclaimerContent
        {
            get { return this.disclaimerContent; }
            set { this.SetProperty(ref this.disclaimerContent, value); }
        }

        private string disclaimerContent;
        private string emailAddress;
        private string emailNotificationSetting;

        public DocumentDisclaimerViewModel()
        {
            this.AgreeCommand = new DelegateCommand<ChildWindow>(this.ExecuteOnAgreeCommand);
            this.CancelCommand = new DelegateCommand<ChildWindow>(this.ExecuteOnCancelCommand);
            this.OnLoadWindowCommand = new DelegateCommand<RadRichTextBox>(this.OnLoaded);
        }

        #region Commands

        /// <summary>
        /// Gets or sets the agree command.
        /// </summary>
        /// <value>
        /// The agree command.
        /// </value>
        public DelegateCommand<ChildWindow> AgreeCommand { get; set; }

        /// <summary>
        /// Gets or sets the cancel command.
        /// </summary>
        /// <value>
        /// The cancel command.
        /// </value>
        public DelegateCommand<ChildWindow> CancelCommand { get; set; }

        /// <summary>
        /// Gets or sets the on load command.
        /// </summary>
        /// <value>
        /// The on load command.
        /// </value>
        public DelegateCommand<RadRichTextBox> OnLoadWindowCommand { get; set; }

        /// <summary>
        /// Executes the on agree command.
        /// </summary>
        /// <param name="win">The win.</param>
        private void ExecuteOnAgreeCommand(ChildWindow win)
        {
            // The result is set before closing so that anyone reading the window's result after it
            // closes sees Yes.
            win.UserDialogResult = DialogResult.Yes;
            win.Close();
        }

        /// <summary>
        /// Executes the on cancel command.
        /// </summary>
        /// <param name="win">The win.</param>
        private void ExecuteOnCancelCommand(ChildWindow win)
        {
            // Leaves UserDialogResult untouched; only the agree path sets it to Yes.
            win.Close();
        }

        #endregion Commands

        /// <summary>
        /// Loads the disclaimer content into the rich text box.
        /// </summary>
        /// <param name="radRichTextBox">The rich text box.</param>
        private void OnLoaded(RadRichTextBox radRichTextBox)
        {
            HtmlFormatProvider htmlFormatProvider = new HtmlFormatProvider();

            // Import parses the HTML string into a document that replaces the box's contents.
            // UpdateLayout then forces a layout pass so the text appears at once.
            radRichTextBox.Document = htmlFormatProvider.Import(this.GetDisclaimerContent());
            radRichTextBox.UpdateLayout();
        }

        /// <summary>
        /// Gets the disclaimer content.
        /// </summary>
        /// <returns>string</returns>
        private string GetDisclaimerContent()
        {
            try
            {
                string documentDisclaimerContent = string.Empty;
                // This is an exact string comparison. Any other value, including null, selects the
                // second text.
                if (emailNotificationSetting == EmailNotification.Yes.ToString())
                {
                    documentDisclaimerContent = "<div style='font-family: 'Segoe UI'; font-size:12px; color=#808080'>" +
                    "<p style='margin-bottom: 7px;margin-top: 7pxpadding :0;'>Email Notification Address: <span style='color:#1BA1E2;'>{0}</span></p>" +
                    "<p style='margin-bottom: 7px;padding :0;'>By enabling notifications, a confirmation email will be sent to <span style='color:#1BA1E2;'>{0}</span> for all faxes submitted. In addition, if you have also selected the Include Document feature, the email notification will include a copy of the delivered document.</p>" +
                    "<p style='margin-bottom: 7px;padding :0;'>Please note that these may contain sensitive information, and you are responsible to ensure your communications comply with State and Federal privacy laws and the policies of your organization.</p>" +
                    "<p style='margin-bottom: 0px; margin-top: 15px; padding :0;'>I confirm that the email address <span style='color:#1BA1E2;'>{0}</span> is correct and belongs to the intended recipient.</p></div>";

                    // string.Format puts the same address into all three {0} slots: the header
                    // line, the confirmation-email sentence and the closing attestation. A null
                    // EmailAddress becomes empty text, and the template holds no other braces for
                    // Format to reject.
                    documentDisclaimerContent = string.Format(documentDisclaimerContent, this.EmailAddress);
                }
                else
                {
                    // This variant has no placeholders, so EmailAddress plays no part here.
                    documentDisclaimerContent = "<div style='font-family: 'Segoe UI'; font-size:12px; color=#808080'>" +
                    "<p style='margin-bottom: 7px;margin-top: 7px;padding :0;'>By selecting <span style='color:#1BA1E2;'>‘ASK’</span> to receive email notifications, you will be prompted to enter an email address when you send a fax.</p>" +
                    "<p style='margin-bottom: 7px;margin-top: 17px;padding :0;'>Please note that notifications may contain sensitive information, and you are responsible to ensure your communications comply with State and Federal privacy laws and the policies of your organization.</p>" +
                    "<p style='margin-bottom: 7px;margin-top: 30px;padding :0;'>I confirm that I fully understand the feature and will ensure the email address I provide is correct and belongs to the intended recipient.</p></div>";
                }

                return documentDisclaimerContent;
            }
            catch (System.Exception ex)
            {
                // Any failure is shown to the user as the full exception text, and null is handed
                // back to OnLoaded.
                Messages.ShowErrorMessage($"{ex.ToString()}", false);
                return null;
            }

        }

        #region Logger

        /// <summary>
        /// The logger property
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(SettingsViewModel));

        #endregion Logger
    }
}
