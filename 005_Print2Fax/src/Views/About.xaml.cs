/*
 * Builds the About window and binds it to a new AboutViewModel that shares the application's event
 * aggregator.
 */
namespace Print2Fax.Views
{
    using P2FChildWindow;
    using Print2Fax.ViewModels;

    public partial class About : ChildWindow
    {
        public About()
        {
            this.InitializeComponent();
            this.DataContext = new AboutViewModel(App.EventAggregator);
        }
    }
}
