/*
 * Shows the disclaimer in a child window with its own view model. Once the window has loaded, it
 * hands the named richTextBox to OnLoadWindowCommand so the HTML can be imported into it.
 */
namespace Print2Fax.Views
{
    using P2FChildWindow;
    using Telerik.Windows.Controls;

    public partial class DocumentDisclaimer : ChildWindow
    {
        public DocumentDisclaimer()
        {
            this.InitializeComponent();
            var viewModel = new ViewModels.DocumentDisclaimerViewModel();
            this.DataContext = viewModel;
            this.Loaded += (s, e) => viewModel.OnLoadWindowCommand.Execute(this.richTextBox);
        }
    }
}
