/*
 * Shows the options child window. It sets an OptionsViewModel built with App.EventAggregator as
 * the data context and runs that model's OnLoadWindowCommand with a null parameter once the window
 * has loaded.
 */
namespace Print2Fax.Views
{
    using P2FChildWindow;

    /// <summary>
    /// Interaction logic for Options.xaml
    /// </summary>
    public partial class Options : ChildWindow
    {
        #region Public Constructor

        public Options()
        {
            this.InitializeComponent();
            var viewModel = new ViewModels.OptionsViewModel(App.EventAggregator);
            this.DataContext = viewModel;
            this.Loaded += (s, e) => viewModel.OnLoadWindowCommand.Execute(null);
        }

        #endregion Public Constructor
    }
}
