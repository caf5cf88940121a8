/*
 * License window bound to a new view model. After Loaded, when the control exists, the rich text
 * box is handed to the view model's load command.
 */
namespace Print2Fax.Views
{
    using P2FChildWindow;
    using Print2Fax.ViewModels;

    public partial class LicenseAgrement : ChildWindow
    {
        public LicenseAgrement()
        {
            this.InitializeComponent();
            var viewModel = new LicenseAgrementViewModel(App.EventAggregator);
            this.DataContext = viewModel;
            this.Loaded += (s, e) => viewModel.OnLoadWindowCommand.Execute(this.richTextBox);
        }
    }
}
