/*
 * Shows the fax-number validation child window. Its data context is a ValidateFaxNumberViewModel
 * built with App.EventAggregator, the same aggregator the options and sending-fax views pass in.
 */
namespace Print2Fax.Views
{
    using P2FChildWindow;

    /// <summary>
    /// Interaction logic for ValidateFaxNumber.xaml
    /// </summary>
    public partial class ValidateFaxNumber : ChildWindow
    {
        #region Public Constructor

        public ValidateFaxNumber()
        {
            this.InitializeComponent();
            this.DataContext = new ViewModels.ValidateFaxNumberViewModel(App.EventAggregator);
        }

        #endregion Public Constructor
    }
}
