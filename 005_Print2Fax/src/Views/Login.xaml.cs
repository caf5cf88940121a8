/*
 * Login window whose view model uses the shared event aggregator. After Loaded, the password box
 * control is passed to its load command.
 */
namespace Print2Fax.Views
{
    using P2FChildWindow;
    using Print2Fax.ViewModels;

    public partial class Login : ChildWindow
    {
        public Login()
        {
            this.InitializeComponent();
            var viewModel = new LoginViewModel(App.EventAggregator);
            this.DataContext = viewModel;
            this.Loaded += (s, e) => viewModel.OnLoadWindowCommand.Execute(this.passwordBox);
        }
    }
}
