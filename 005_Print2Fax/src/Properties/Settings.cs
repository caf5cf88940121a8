using System.Configuration;

namespace Print2Fax.Properties
{
    /// <summary>
    /// The user's saved preferences, the stored values PreferenceSettings is made from.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("APIService")]
        public string TransportType { get { return (string)this[nameof(TransportType)]; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AlwaysIncludeCoverPage { get { return (bool)this[nameof(AlwaysIncludeCoverPage)]; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AlwaysPromptForProfile { get { return (bool)this[nameof(AlwaysPromptForProfile)]; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DisplaySendingDialog { get { return (bool)this[nameof(DisplaySendingDialog)]; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IncludeDeliveredImageWithNotificationEmail { get { return (bool)this[nameof(IncludeDeliveredImageWithNotificationEmail)]; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string MAPIProfile { get { return (string)this[nameof(MAPIProfile)]; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SenderCompany { get { return (string)this[nameof(SenderCompany)]; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SenderFax { get { return (string)this[nameof(SenderFax)]; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SenderName { get { return (string)this[nameof(SenderName)]; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SenderPhone { get { return (string)this[nameof(SenderPhone)]; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ServerSideCoverPageName { get { return (string)this[nameof(ServerSideCoverPageName)]; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string WebServiceNotifiationEmailAddress { get { return (string)this[nameof(WebServiceNotifiationEmailAddress)]; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string WebServicePassword { get { return (string)this[nameof(WebServicePassword)]; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string WebServiceUsername { get { return (string)this[nameof(WebServiceUsername)]; } }

        [UserScopedSetting, DefaultSettingValue("Ask")]
        public string AskForNotificationEmailAddress { get { return (string)this[nameof(AskForNotificationEmailAddress)]; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool RequiresReferenceCode { get { return (bool)this[nameof(RequiresReferenceCode)]; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AutoClose { get { return (bool)this[nameof(AutoClose)]; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EnforceUniqueName { get { return (bool)this[nameof(EnforceUniqueName)]; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool RememberCredentialsOnApplicationExit { get { return (bool)this[nameof(RememberCredentialsOnApplicationExit)]; } }
    }
}
