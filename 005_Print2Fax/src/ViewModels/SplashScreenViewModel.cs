/*
 * Exposes ConfigSettings.Splash read-only for binding. The setting is read on every get, and no
 * change notification is raised.
 */
namespace Print2Fax.ViewModels
{
    using Prism.Events;
    using Prism.Mvvm;
    using P2FDataAccess;

    public class SplashScreenViewModel : BindableBase
    {
        private readonly IEventAggregator _eventAggregator;

        public SplashScreenViewModel(IEventAggregator eventAggregator)
        {
            this._eventAggregator = eventAggregator;
        }

        public string Splash
        {
            get { return ConfigSettings.Splash; }
        }
    }
}
