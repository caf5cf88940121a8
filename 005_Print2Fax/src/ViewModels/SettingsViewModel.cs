namespace Print2Fax.ViewModels
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using P2FChildWindow;
    using P2FModels;
    using Prism.Commands;
    using Prism.Mvvm;
    using Print2Fax.Models;
    using Print2Fax.Views;

    /// <summary>
    /// The Settings window's view model: the saved preferences, edited and saved back.
    /// </summary>
    public class SettingsViewModel : BindableBase
    {
        public SettingsViewModel()
        {
            Preferences = new PreferenceSettings(Properties.Settings.Default);

            // The window binds through Preferences, so each change, such as the addresses that
            // OnceOnly and Disable clear, is shown at once.
            Preferences.ValueChanged += (sender, e) => OnPropertyChanged(nameof(Preferences));
        }

        public PreferenceSettings Preferences { get; }

        public string[] NotificationChoices { get; } = Enum.GetNames(typeof(EmailNotification));

        /// <summary>
        /// The notification choice; a change to Yes or Ask is kept only when the disclaimer is agreed to.
        /// </summary>
        public string AskForNotificationEmailAddress
        {
            get { return Preferences.AskForNotificationEmailAddress; }
            set
            {
                if (value != Preferences.AskForNotificationEmailAddress &&
                    (value == EmailNotification.Yes.ToString() || value == EmailNotification.Ask.ToString()) &&
                    !ConfirmDisclaimer(value))
                {
                    OnPropertyChanged(nameof(AskForNotificationEmailAddress));
                    return;
                }

                Preferences.AskForNotificationEmailAddress = value;
                OnPropertyChanged(nameof(AskForNotificationEmailAddress));
            }
        }

        public ICommand SaveCommand
        {
            get { return saveCommand ?? (saveCommand = new DelegateCommand<Window>(RaiseSaveCommand)); }
        }

        public ICommand CancelCommand
        {
            get { return cancelCommand ?? (cancelCommand = new DelegateCommand<Window>(win => win.Close())); }
        }

        // Kept as ICommand, so the view model loads where there is no WPF.
        private ICommand saveCommand;
        private ICommand cancelCommand;

        /// <summary>
        /// Saves the preferences back to the stored settings.
        /// </summary>
        public void Save()
        {
            Preferences.Save(Properties.Settings.Default);
        }

        private bool ConfirmDisclaimer(string setting)
        {
            var disclaimer = new DocumentDisclaimer();
            var viewModel = (DocumentDisclaimerViewModel)disclaimer.DataContext;
            viewModel.EmailNotificationSetting = setting;
            viewModel.EmailAddress = Preferences.WebServiceNotifiationEmailAddress;
            return disclaimer.ShowDialogWindow() == DialogResult.Yes;
        }

        private void RaiseSaveCommand(Window win)
        {
            Save();
            win.Close();
        }
    }
}
