namespace Print2Fax.Views
{
    using P2FChildWindow;

    /// <summary>
    /// Interaction logic for SendingFax.xaml
    /// </summary>
    public partial class SendingFax : ChildWindow
    {
        #region Public Constructor

        /// <summary>
        /// Child window shown during sending; progress and closing are driven through its binding.
        /// </summary>
        public SendingFax()
        {
            this.InitializeComponent();
            this.DataContext = new ViewModels.SendingFaxViewModel(App.EventAggregator);
        }

        #endregion Public Constructor
    }
}
