/*
 * Shows the sending-fax child window. It builds a SendingFaxViewModel with App.EventAggregator,
 * passes the window itself to OnLoadWindowCommand once loaded, and routes the Copy click to the
 * view model's CopyCommand.
 */
namespace Print2Fax.Views
{
    using P2FChildWindow;

    /// <summary>
    /// Interaction logic for SendingFax.xaml
    /// </summary>
    public partial class SendingFax : ChildWindow
    {
        #region Public Constructor

        public SendingFax()
        {
            this.InitializeComponent();
            var viewModel = new ViewModels.SendingFaxViewModel(App.EventAggregator);
            this.DataContext = viewModel;
            this.Loaded += (s, e) => viewModel.OnLoadWindowCommand.Execute(this);
        }

        private void Copy_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // CopyCommand takes a GridViewRow, so a detached row is built around the grid's
            // selected item. With nothing selected, Item is null.
            var row = new Telerik.Windows.Controls.GridView.GridViewRow { Item = statusGrid.SelectedItem, GridViewDataControl = statusGrid };
            ((ViewModels.SendingFaxViewModel)this.DataContext).CopyCommand.Execute(row);
        }

        #endregion Public Constructor
    }
}
