namespace Print2Fax
{
    using System.Windows;
    using log4net.Config;
    using P2FDataAccess;
    using Prism.Events;
    using Print2Fax.Service;
    using Print2Fax.ViewModels;
    using Print2Fax.Views;

    /// <summary>
    /// The start: the main window in the tray, then the login on load.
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

            var viewModel = new MainWindowViewModel();
            GlobalData.MainWindowViewModel = viewModel;
            MainWindow = new MainWindow { DataContext = viewModel };
            GlobalData.IsApplicationLoaded = true;

            await new LoginService(EventAggregator).LoginOnLoad(viewModel);
        }
    }
}
