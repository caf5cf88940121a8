/*
 * Builds the alert window's XAML, and no data context is set here.
 */
namespace Print2Fax.Views
{
    using P2FChildWindow;

    public partial class Alert : ChildWindow
    {
        public Alert()
        {
            this.InitializeComponent();
        }
    }
}
