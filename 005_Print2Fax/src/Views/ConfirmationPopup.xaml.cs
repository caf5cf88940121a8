/*
 * Builds the confirmation popup's XAML, and no data context is set here.
 */
namespace Print2Fax.Views
{
    using P2FChildWindow;

    public partial class ConfirmationPopup : ChildWindow
    {
        public ConfirmationPopup()
        {
            this.InitializeComponent();
        }
    }
}
