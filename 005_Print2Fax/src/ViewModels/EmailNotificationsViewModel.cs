/*
 * Collects a notification e-mail address that is typed twice and checks both copies. On success it
 * publishes the address in GlobalData.EmailNotifications for the rest of the program. OK runs
 * SaveEmailNotification and, only when that succeeds, marks EmailWindowResult as Save and sets
 * DialogResult to true. Skip clears the shared address, marks Skip and sets DialogResult to false.
 * EmailWindowResult stays SendInFax if neither command ran, and FocusedOn carries the name of the
 * field to focus after a failed check.
 */
using log4net;
using Prism.Commands;
using Prism.Mvvm;
using P2FDataAccess;
using P2FModels;
using System;

namespace Print2Fax.ViewModels
{
    public class EmailNotificationsViewModel : BindableBase
    {
        #region Properties

        #region Data Members

        private static readonly ILog log = LogManager.GetLogger(typeof(EmailNotificationsViewModel));
        private string focusedOn;
        private string emailNotificationAddress;
        private string secondaryEmailNotificationAddress;
        private bool showSecondaryEmailTxtField;
        private bool includeDocument = false;
        private WindowResult emailWindowResult;
        #endregion

        /// <summary>
        /// The setter raises no change notification, so a binding to this property does not see
        /// later updates.
        /// </summary>
        public WindowResult EmailWindowResult
        {
            get { return this.emailWindowResult; }
            set { this.emailWindowResult = value; }
        }
        public string EmailNotificationAddress
        {
            get { return this.emailNotificationAddress; }
            set
            {
                if(string.IsNullOrEmpty(value))
                {
                    ShowSecondaryEmailTxtField = false;
                }
                else
                {
                    ShowSecondaryEmailTxtField = this.emailNotificationAddress != value ? true : false;
                }
                SetProperty(ref this.emailNotificationAddress, value);
            }
        }
        public string SecondaryEmailNotificationAddress
        {
            get { return this.secondaryEmailNotificationAddress; }
            set { SetProperty(ref this.secondaryEmailNotificationAddress, value); }
        }

        public bool ShowSecondaryEmailTxtField
        {
            get { return showSecondaryEmailTxtField; }
            set { SetProperty(ref this.showSecondaryEmailTxtField, value); }
        }

        public string FocusedOn { get { return focusedOn; } set { SetProperty(ref focusedOn, value); } }


        /// <summary>
        /// Unlike the other bound properties, this setter raises no change notification.
        /// </summary>
        public bool IncludeDocument
        {
            get { return includeDocument; }
            set { this.includeDocument = value; }
        }

        #endregion

        #region ICommand Implementations

        public DelegateCommand<System.Windows.Window> OkCommand { get; set; }
        public DelegateCommand<System.Windows.Window> SkipCommand { get; set; }


        #endregion

        #region Constructor

        public EmailNotificationsViewModel()
        {
            OkCommand = new DelegateCommand<System.Windows.Window>(RaiseOkCommand);
            SkipCommand = new DelegateCommand<System.Windows.Window>(RaiseSkipCommand);
            EmailWindowResult = WindowResult.SendInFax;
            // The same name is set again by SaveEmailNotification whenever the primary address
            // fails a check.
            FocusedOn = "NotificationEmail";
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// On a window shown with ShowDialog, setting DialogResult also closes it, which is why no
        /// Close call follows. If a check fails, nothing is set and the dialog stays open.
        /// </summary>
        private void RaiseOkCommand(System.Windows.Window win)
        {
            if (SaveEmailNotification())
            {
                EmailWindowResult = WindowResult.Save;
                win.DialogResult = true;
            }
        }

        private void RaiseSkipCommand(System.Windows.Window win)
        {
            // Clearing the shared address means that a value saved in an earlier run of this
            // dialog is not kept after Skip.
            GlobalData.EmailNotifications = string.Empty;
            EmailWindowResult = WindowResult.Skip;
            win.DialogResult = false;
        }

        /// <summary>
        /// The checks run in a fixed order and stop at the first failure: primary empty, primary
        /// invalid, confirmation empty, confirmation invalid, then the two addresses differ. Each
        /// failure shows one warning, points FocusedOn at the field to fix and returns false. Only
        /// a full pass writes GlobalData.EmailNotifications and returns true.
        /// </summary>
        public bool SaveEmailNotification()
        {
            try
            {
                log.InfoFormat("Saving notification email.", new object[0]);
                if (string.IsNullOrEmpty(EmailNotificationAddress))
                {
                    log.WarnFormat("Email Id is empty.", new object[0]);
                    Messages.ShowWarningMessage("You must supply an e-mail address", false);
                    FocusedOn = "NotificationEmail";
                    return false;
                }
                else
                {
                    if (!P2FModels.Utils.IsValidEmail(EmailNotificationAddress))
                    {
                        log.WarnFormat("Email Id is invalid.", new object[0]);
                        Messages.ShowWarningMessage("Please supply a valid e-mail address, " + EmailNotificationAddress + " is not a recognized e-mail address", false);
                        FocusedOn = "NotificationEmail";
                        return false;
                    }
                }

                if (string.IsNullOrEmpty(SecondaryEmailNotificationAddress))
                {
                    log.WarnFormat("Confirmation Email Id is empty.", new object[0]);
                    Messages.ShowWarningMessage("You must supply confirmation e-mail address also", false);
                    FocusedOn = "SecondaryNotificationEmail";
                    return false;
                }
                else
                {
                    if (!P2FModels.Utils.IsValidEmail(SecondaryEmailNotificationAddress))
                    {
                        log.WarnFormat("Confirmation Email Id is invalid.", new object[0]);
                        Messages.ShowWarningMessage("Please supply a valid e-mail address, " + SecondaryEmailNotificationAddress + " is not a recognized e-mail address", false);
                        FocusedOn = "SecondaryNotificationEmail";
                        return false;
                    }
                }

                if (this.EmailNotificationAddress != this.SecondaryEmailNotificationAddress)
                {
                    log.WarnFormat("Email Id's are not matching", new object[0]);
                    Messages.ShowWarningMessage("Email Address Mismatch", false);
                    FocusedOn = "SecondaryNotificationEmail";
                    return false;
                }

                GlobalData.EmailNotifications = EmailNotificationAddress;

                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged and becomes false below, so the OK command treats it
                // like a failed check and leaves the dialog open.
                log.Error("Unknown error while saving notification email.");
                log.Error("Error Info : ", ex);
            }
            return false;
        }

        #endregion


    }
}
