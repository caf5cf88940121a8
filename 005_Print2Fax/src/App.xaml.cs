namespace Print2Fax
{
    using System.Windows;
    using System.Windows.Interop;
    using log4net.Config;
    using P2FDataAccess;
    using Prism.Events;
    using Print2Fax.Service;
    using Print2Fax.ViewModels;
    using Print2Fax.Views;

    /// <summary>
    /// The start: the licence agreement on first run, the main window in the tray with the print
    /// capture, then the login on load.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The one event aggregator the windows and services share.
        /// </summary>
        public static IEventAggregator EventAggregator { get; } = new EventAggregator();

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            XmlConfigurator.Configure();

            if (!ConfigSettings.AgreeLicenseAgreement)
            {
                new LicenseAgrement().ShowDialogWindow();
            }

            var loginService = new LoginService(EventAggregator);
            var viewModel = new MainWindowViewModel(loginService);
            GlobalData.MainWindowViewModel = viewModel;
            MainWindow = new MainWindow { DataContext = viewModel };

            // The login and the messages take the hidden main window as their owner, which WPF
            // allows only once the window has a handle.
            new WindowInteropHelper(MainWindow).EnsureHandle();
            GlobalData.IsApplicationLoaded = true;
            viewModel.StartCapture(ConfigSettings.SpoolFolder);

            if (Print2Fax.Properties.Settings.Default.AlwaysPromptForProfile)
            {
                new ChooseEmailProfile().ShowDialogWindow();
            }

            await loginService.LoginOnLoad(viewModel);
        }
    }
}
