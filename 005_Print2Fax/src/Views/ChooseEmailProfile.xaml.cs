/*
 * Shows the e-mail profile chooser, bound to a new view model that uses the application's shared
 * event aggregator.
 */
namespace Print2Fax.Views
{
    using P2FChildWindow;
    using Print2Fax.ViewModels;

    public partial class ChooseEmailProfile : ChildWindow
    {
        public ChooseEmailProfile()
        {
            this.InitializeComponent();
            this.DataContext = new ChooseEmailProfileViewModel(App.EventAggregator);
        }
    }
}
