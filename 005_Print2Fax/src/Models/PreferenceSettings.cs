/*
 * Keeps the fax client's user preferences in memory and raises ValueChanged, carrying the property
 * name, whenever a setter actually changes a value. The internal constructor copies each value out
 * of the application Settings object, and Save copies the values back before calling
 * settings.Save(), so the two form a load/store round trip. Every setter compares, stores and then
 * notifies only if the value changed and a handler is attached. AskForNotificationEmailAddress
 * also clears both notification addresses, so its order relative to the address properties matters
 * when loading and when assigning. The secondary notification address is neither loaded nor saved.
 */
using log4net;
using Print2Fax.Interface;
using P2FModels;
using Print2Fax.Properties;
using System;

namespace Print2Fax.Models
{
    /// <summary>
    /// The public parameterless constructor leaves every preference false or null. Registration
    /// serializes this type with Newtonsoft.Json, which can create instances through that
    /// constructor.
    /// </summary>
    public class PreferenceSettings : IPreferencesModel
    {
        /// <summary>
        /// Class-wide log4net logger. The loading constructor writes any failure to it after
        /// showing the error message.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(PreferenceSettings));
        private bool alwaysPromptForProfile;
        private bool alwaysIncludeCoverPage;
        /// <summary>
        /// Stored as text rather than as a bool or enum. The setter compares it with
        /// EmailNotification member names such as OnceOnly and Disable.
        /// </summary>
        private string askForNotificationEmailAddress;
        private bool displaySendingDialog;
        private bool includeDeliveredImageWithNotificationEmail;
        private string mAPIProfile;
        private string senderCompany;
        private bool requiresReferenceCode;
        private string senderFax;
        private string senderName;
        private string senderPhone;
        private string serverSideCoverPageName;
        private string transportType;
        private string webServiceNotifiationEmailAddress;
        /// <summary>
        /// Only set in memory: neither the loading constructor nor Save maps it to Settings. It
        /// starts null on every new instance unless a loaded ask mode of OnceOnly or Disable clears
        /// it to an empty string.
        /// </summary>
        private string webServiceNotifiationSecondaryEmailAddress;
        private string webServicePassword;
        private string webServiceUsername;
        private bool autoClose;
        private bool enforceUniqueName;
        private bool rememberCredentialsOnApplicationExit;

        /// <summary>
        /// Raised after a setter stores a different value; the args' value holds the property name
        /// from nameof, e.g. "SenderFax". Nothing is raised while the loading constructor runs,
        /// because no handler can be attached to a new instance yet.
        /// </summary>
        public event PreferencesModelChangedEventHandler ValueChanged;


        /// <summary>
        /// Ctor;
        /// </summary>
        public PreferenceSettings() { }

        /// <summary>
        /// Loads every stored preference except the secondary notification address, going through
        /// the public setters. If reading any setting throws, including when settings is null, the
        /// error is shown and logged and construction still completes. Properties not yet reached
        /// keep their defaults of false or null.
        /// </summary>
        internal PreferenceSettings(Settings settings)
        {
            try
            {
                // TransportType is loaded first, so a failure on this line leaves every preference
                // at its default.
                TransportType = settings.TransportType;
                AlwaysIncludeCoverPage = settings.AlwaysIncludeCoverPage;
                AlwaysPromptForProfile = settings.AlwaysPromptForProfile;
                DisplaySendingDialog = settings.DisplaySendingDialog;
                IncludeDeliveredImageWithNotificationEmail = settings.IncludeDeliveredImageWithNotificationEmail;
                MAPIProfile = settings.MAPIProfile;
                SenderCompany = settings.SenderCompany;
                SenderFax = settings.SenderFax;
                SenderName = settings.SenderName;
                SenderPhone = settings.SenderPhone;
                ServerSideCoverPageName = settings.ServerSideCoverPageName;
                WebServiceNotifiationEmailAddress = settings.WebServiceNotifiationEmailAddress;
                WebServicePassword = settings.WebServicePassword;
                WebServiceUsername = settings.WebServiceUsername;
                // Order matters here: the notification address was loaded two lines earlier. A
                // stored ask mode of OnceOnly or Disable now wipes that address again through the
                // setter.
                AskForNotificationEmailAddress = settings.AskForNotificationEmailAddress;
                RequiresReferenceCode = settings.RequiresReferenceCode;
                AutoClose = settings.AutoClose;
                EnforceUniqueName = settings.EnforceUniqueName;
                RememberCredentialsOnApplicationExit = settings.RememberCredentialsOnApplicationExit;
            }
            catch (Exception e)
            {
                // Only the exception's message is shown to the user; the full exception goes to
                // the log.
                Messages.ShowErrorMessage(e.Message, false);
                log.Error("Error-> ", e);
            }
        }

        /// <summary>
        /// Writes the preferences back to the stored settings and saves them.
        /// </summary>
        internal void Save(Settings settings)
        {
            // Mirrors the constructor's mapping field for field. A new preference must be added in
            // both places to survive a save and reload.
            settings.TransportType = TransportType;
            settings.AlwaysIncludeCoverPage = AlwaysIncludeCoverPage;
            settings.AlwaysPromptForProfile = AlwaysPromptForProfile;
            settings.DisplaySendingDialog = DisplaySendingDialog;
            settings.IncludeDeliveredImageWithNotificationEmail = IncludeDeliveredImageWithNotificationEmail;
            settings.MAPIProfile = MAPIProfile;
            settings.SenderCompany = SenderCompany;
            settings.SenderFax = SenderFax;
            settings.SenderName = SenderName;
            settings.SenderPhone = SenderPhone;
            settings.ServerSideCoverPageName = ServerSideCoverPageName;
            settings.WebServiceNotifiationEmailAddress = WebServiceNotifiationEmailAddress;
            settings.WebServicePassword = WebServicePassword;
            settings.WebServiceUsername = WebServiceUsername;
            settings.AskForNotificationEmailAddress = AskForNotificationEmailAddress;
            settings.RequiresReferenceCode = RequiresReferenceCode;
            settings.AutoClose = AutoClose;
            settings.EnforceUniqueName = EnforceUniqueName;
            settings.RememberCredentialsOnApplicationExit = RememberCredentialsOnApplicationExit;
            // Called only after all nineteen values have been copied, so the stored settings
            // receive a complete set.
            settings.Save();
        }

        #region Properties (20)

        /// <summary>
        /// Always prompt for the profile.
        /// </summary>
        public bool AlwaysPromptForProfile
        {
            get { return alwaysPromptForProfile; }
            set
            {
                // Compared before assignment, so re-setting the current value, e.g. true over
                // true, raises nothing.
                bool isChanged = alwaysPromptForProfile != value;
                alwaysPromptForProfile = value;

                // The null check skips notification when no handler is attached; the value is
                // stored either way.
                if (ValueChanged != null && isChanged)
                {
                    // The args carry only the name. Handlers read the new value back from this
                    // object.
                    ValueChanged(this, new PreferencesModelChangedEventArgs() { value = nameof(AlwaysPromptForProfile) });
                }
            }
        }


        /// <summary>
        /// Include the cover for all transmissions
        /// </summary>
        public bool AlwaysIncludeCoverPage
        {
            get { return alwaysIncludeCoverPage; }
            set
            {
                bool isChanged = alwaysIncludeCoverPage != value;
                alwaysIncludeCoverPage = value;
                if (ValueChanged != null && isChanged)
                {
                    ValueChanged(this, new PreferencesModelChangedEventArgs() { value = nameof(AlwaysIncludeCoverPage) });
                }
            }
        }


        /// <summary>
        /// Ask for Email Address for delivery confirmation
        /// </summary>
        public string AskForNotificationEmailAddress
        {
            get { return askForNotificationEmailAddress; }
            set
            {
                bool isChanged = askForNotificationEmailAddress != value;
                // Stored before the clearing check, so the comparison below reads the new mode.
                askForNotificationEmailAddress = value;

                // String == is an ordinal, case-sensitive match against the enum member names, so
                // "disable" in lower case leaves the addresses intact. The check runs even when
                // the mode did not change, so re-setting OnceOnly clears addresses entered since
                // then.
                if (askForNotificationEmailAddress == EmailNotification.OnceOnly.ToString() || askForNotificationEmailAddress == EmailNotification.Disable.ToString())
                {
                    // Each assignment goes through its own setter. A handler therefore sees the
                    // primary address change, then the secondary, and only then
                    // AskForNotificationEmailAddress. An address that is already "" raises
                    // nothing, while a null address becomes "" and counts as a change.
                    WebServiceNotifiationEmailAddress = "";
                    WebServiceNotifiationSecondaryEmailAddress = "";
                }
                // isChanged reflects only the mode itself; the address events above are raised
                // independently of it.
                if (ValueChanged != null && isChanged)
                {
                    ValueChanged(this, new PreferencesModelChangedEventArgs() { value = nameof(AskForNotificationEmailAddress) });
                }
            }
        }


        /// <summary>
        /// Display transmitting dialog
        /// </summary>
        public bool DisplaySendingDialog
        {
            get { return displaySendingDialog; }
            set
            {
                bool isChanged = displaySendingDialog != value;
                displaySendingDialog = value;
                if (ValueChanged != null && isChanged)
                {
                    ValueChanged(this, new PreferencesModelChangedEventArgs() { value = nameof(DisplaySendingDialog) });
                }
            }
        }


        /// <summary>
        /// Include delivered image in notification email
        /// </summary>
        public bool IncludeDeliveredImageWithNotificationEmail
        {
            get { return includeDeliveredImageWithNotificationEmail; }
            set
            {
                bool isChanged = includeDeliveredImageWithNotificationEmail != value;
                includeDeliveredImageWithNotificationEmail = value;
                if (ValueChanged != null && isChanged)
                {
                    ValueChanged(this, new PreferencesModelChangedEventArgs() { value = nameof(IncludeDeliveredImageWithNotificationEmail) });
                }
            }
        }


        /// <summary>
        /// The profile name when sending an email
        /// </summary>
        public string MAPIProfile
        {
            get { return mAPIProfile; }
            set
            {
                // String != compares by content. Another string instance with the same text counts
                // as unchanged, while null versus "" counts as a change.
                bool isChanged = mAPIProfile != value;
                mAPIProfile = value;
                if (ValueChanged != null && isChanged)
                {
                    ValueChanged(this, new PreferencesModelChangedEventArgs() { value = nameof(MAPIProfile) });
                }
            }
        }


        /// <summary>
        ///  Reference code is required for all MFT transmissions
        /// </summary>
        public bool RequiresReferenceCode
        {
            get { return requiresReferenceCode; }
            set
            {
                bool isChanged = requiresReferenceCode != value;
                requiresReferenceCode = value;
                if (ValueChanged != null && isChanged)
                {
                    ValueChanged(this, new PreferencesModelChangedEventArgs() { value = nameof(RequiresReferenceCode) });
                }
            }
        }


        /// <summary>
        /// Sender's Company Name
        /// </summary>
        public string SenderCompany
        {
            get { return senderCompany; }
            set
            {
                bool isChanged = senderCompany != value;
                senderCompany = value;
                if (ValueChanged != null && isChanged)
                {
                    ValueChanged(this, new PreferencesModelChangedEventArgs() { value = nameof(SenderCompany) });
                }
            }
        }


        /// <summary>
        /// Sender's Fax Number
        /// </summary>
        public string SenderFax
        {
            get { return senderFax; }
            set
            {
                bool isChanged = senderFax != value;
                senderFax = value;
                if (ValueChanged != null && isChanged)
                {
                    ValueChanged(this, new PreferencesModelChangedEventArgs() { value = nameof(SenderFax) });
                }
            }
        }


        /// <summary>
        /// Sender's Name
        /// </summary>
        public string SenderName
        {
            get { return senderName; }
            set
            {
                bool isChanged = senderName != value;
                senderName = value;
                if (ValueChanged != null && isChanged)
                {
                    ValueChanged(this, new PreferencesModelChangedEventArgs() { value = nameof(SenderName) });
                }
            }
        }


        /// <summary>
        /// Sender's Phone Number
        /// </summary>
        public string SenderPhone
        {
            get { return senderPhone; }
            set
            {
                bool isChanged = senderPhone != value;
                senderPhone = value;
                if (ValueChanged != null && isChanged)
                {
                    ValueChanged(this, new PreferencesModelChangedEventArgs() { value = nameof(SenderPhone) });
                }
            }
        }


        /// <summary>
        /// The cover page name we'll send to the server 
        /// </summary>
        public string ServerSideCoverPageName
        {
            get { return serverSideCoverPageName; }
            set
            {
                bool isChanged = serverSideCoverPageName != value;
                serverSideCoverPageName = value;
                if (ValueChanged != null && isChanged)
                {
                    ValueChanged(this, new PreferencesModelChangedEventArgs() { value = nameof(ServerSideCoverPageName) });
                }
            }
        }


        /// <summary>
        /// The transport we'll use to deliver the fax
        /// </summary>
        public string TransportType
        {
            get { return transportType; }
            set
            {
                bool isChanged = transportType != value;
                transportType = value;
                if (ValueChanged != null && isChanged)
                {
                    // Stored as free text; no check against known transport names happens in this
                    // setter.
                    ValueChanged(this, new PreferencesModelChangedEventArgs() { value = nameof(TransportType) });
                }
            }
        }


        /// <summary>
        ///  The Email Address that receives the notification email
        /// </summary>
        public string WebServiceNotifiationEmailAddress
        {
            // Can change indirectly: any assignment of OnceOnly or Disable to
            // AskForNotificationEmailAddress, even a repeated one, empties it.
            get { return webServiceNotifiationEmailAddress; }
            set
            {
                bool isChanged = webServiceNotifiationEmailAddress != value;
                webServiceNotifiationEmailAddress = value;
                if (ValueChanged != null && isChanged)
                {
                    ValueChanged(this, new PreferencesModelChangedEventArgs() { value = nameof(WebServiceNotifiationEmailAddress) });
                }
            }
        }


        /// <summary>
        /// The secondary Email Address that receives the notification email
        /// </summary>
        public string WebServiceNotifiationSecondaryEmailAddress
        {
            get { return webServiceNotifiationSecondaryEmailAddress; }
            set
            {
                bool isChanged = webServiceNotifiationSecondaryEmailAddress != value;
                webServiceNotifiationSecondaryEmailAddress = value;
                if (ValueChanged != null && isChanged)
                {
                    ValueChanged(this, new PreferencesModelChangedEventArgs() { value = nameof(WebServiceNotifiationSecondaryEmailAddress) });
                }
            }
        }


        /// <summary>
        /// The Current web service password
        /// </summary>
        public string WebServicePassword
        {
            get { return webServicePassword; }
            set
            {
                bool isChanged = webServicePassword != value;
                webServicePassword = value;
                if (ValueChanged != null && isChanged)
                {
                    ValueChanged(this, new PreferencesModelChangedEventArgs() { value = nameof(WebServicePassword) });
                }
            }
        }


        /// <summary>
        /// The current web service username
        /// </summary>
        public string WebServiceUsername
        {
            get { return webServiceUsername; }
            set
            {
                bool isChanged = webServiceUsername != value;
                webServiceUsername = value;
                if (ValueChanged != null && isChanged)
                {
                    ValueChanged(this, new PreferencesModelChangedEventArgs() { value = nameof(WebServiceUsername) });
                }
            }
        }

        /// <summary>
        /// Automatically close the Print2Fax application on send.
        /// </summary>
        public bool AutoClose
        {
            get { return autoClose; }
            set
            {
                bool isChanged = autoClose != value;
                autoClose = value;
                if (ValueChanged != null && isChanged)
                {
                    ValueChanged(this, new PreferencesModelChangedEventArgs() { value = nameof(AutoClose) });
                }
            }
        }

        /// <summary>
        /// Remembers the user credentials on when the application is exited.
        /// </summary>
        public bool RememberCredentialsOnApplicationExit
        {
            get { return rememberCredentialsOnApplicationExit; }
            set
            {
                // As in the other setters, the field is written before the event fires, so a
                // handler reading this property sees the new setting.
                bool isChanged = rememberCredentialsOnApplicationExit != value;
                rememberCredentialsOnApplicationExit = value;
                if (ValueChanged != null && isChanged)
                {
                    ValueChanged(this, new PreferencesModelChangedEventArgs() { value = nameof(RememberCredentialsOnApplicationExit) });
                }
                rememberCredentialsOnApplicationExit = value;
            }
        }

        /// <summary>
        /// Enforce unique file name for the uploaded file.
        /// </summary>
        public bool EnforceUniqueName
        {
            get { return enforceUniqueName; }
            set
            {
                bool isChanged = enforceUniqueName != value;
                enforceUniqueName = value;
                if (ValueChanged != null && isChanged)
                {
                    ValueChanged(this, new PreferencesModelChangedEventArgs() { value = nameof(EnforceUniqueName) });
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Event data for ValueChanged: value is the name of the changed property, not its new value.
    /// </summary>
    public class PreferencesModelChangedEventArgs : EventArgs
    {
        public string value;
    }
}
