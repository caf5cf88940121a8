/*
 * Per-user preferences kept through .NET application settings. Each property reads and writes the
 * base class indexer under its own name. Its attribute marks it user-scoped and gives the text
 * default it has until a value is saved. Callers reach all of them through the one shared Default
 * instance, so a value set anywhere in the process is what every other reader sees.
 */
using System.Configuration;

namespace Print2Fax.Properties
{
    /// <summary>
    /// The user's saved preferences, the stored values PreferenceSettings is made from.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so that reads and writes from several threads are
        /// serialized. Every caller shares this wrapper rather than making its own Settings.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The transport is kept as free text rather than an enum, so a stored value is taken as it
        /// stands with no check against known transports.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("APIService")]
        public string TransportType { get { return (string)this[nameof(TransportType)]; } set { this[nameof(TransportType)] = value; } }

        /// <summary>
        /// The default text "False" is converted to bool by the settings system. The getter then
        /// casts the indexer's object straight to bool.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AlwaysIncludeCoverPage { get { return (bool)this[nameof(AlwaysIncludeCoverPage)]; } set { this[nameof(AlwaysIncludeCoverPage)] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AlwaysPromptForProfile { get { return (bool)this[nameof(AlwaysPromptForProfile)]; } set { this[nameof(AlwaysPromptForProfile)] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DisplaySendingDialog { get { return (bool)this[nameof(DisplaySendingDialog)]; } set { this[nameof(DisplaySendingDialog)] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IncludeDeliveredImageWithNotificationEmail { get { return (bool)this[nameof(IncludeDeliveredImageWithNotificationEmail)]; } set { this[nameof(IncludeDeliveredImageWithNotificationEmail)] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string MAPIProfile { get { return (string)this[nameof(MAPIProfile)]; } set { this[nameof(MAPIProfile)] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SenderCompany { get { return (string)this[nameof(SenderCompany)]; } set { this[nameof(SenderCompany)] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SenderFax { get { return (string)this[nameof(SenderFax)]; } set { this[nameof(SenderFax)] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SenderName { get { return (string)this[nameof(SenderName)]; } set { this[nameof(SenderName)] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SenderPhone { get { return (string)this[nameof(SenderPhone)]; } set { this[nameof(SenderPhone)] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ServerSideCoverPageName { get { return (string)this[nameof(ServerSideCoverPageName)]; } set { this[nameof(ServerSideCoverPageName)] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string WebServiceNotifiationEmailAddress { get { return (string)this[nameof(WebServiceNotifiationEmailAddress)]; } set { this[nameof(WebServiceNotifiationEmailAddress)] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string WebServicePassword { get { return (string)this[nameof(WebServicePassword)]; } set { this[nameof(WebServicePassword)] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string WebServiceUsername { get { return (string)this[nameof(WebServiceUsername)]; } set { this[nameof(WebServiceUsername)] = value; } }

        /// <summary>
        /// Unlike its bool neighbours, this choice is a string whose default is the word Ask.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Ask")]
        public string AskForNotificationEmailAddress { get { return (string)this[nameof(AskForNotificationEmailAddress)]; } set { this[nameof(AskForNotificationEmailAddress)] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool RequiresReferenceCode { get { return (bool)this[nameof(RequiresReferenceCode)]; } set { this[nameof(RequiresReferenceCode)] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AutoClose { get { return (bool)this[nameof(AutoClose)]; } set { this[nameof(AutoClose)] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EnforceUniqueName { get { return (bool)this[nameof(EnforceUniqueName)]; } set { this[nameof(EnforceUniqueName)] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool RememberCredentialsOnApplicationExit { get { return (bool)this[nameof(RememberCredentialsOnApplicationExit)]; } set { this[nameof(RememberCredentialsOnApplicationExit)] = value; } }
    }
}
