/*
 * Sign-in dialog for a linked Exchange book. Its view model gets the credential to edit. Once the
 * window has loaded, the view model's load command receives the password box control itself, so it
 * reads the password from the control.
 */
namespace Print2Fax.Views
{
    using P2FChildWindow;
    using P2FModels;
    using Print2Fax.ViewModels;

    public partial class ExchangeCredential : ChildWindow
    {
        public ExchangeCredential(OutlookExchangeCredential credential)
        {
            this.InitializeComponent();
            var viewModel = new ExchangeCredentialViewModel(credential);
            this.DataContext = viewModel;
            this.Loaded += (s, e) => viewModel.OnLoadWindowCommand.Execute(this.passwordBox);
        }
    }
}
