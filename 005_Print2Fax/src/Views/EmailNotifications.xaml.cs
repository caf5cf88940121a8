/*
 * Shows the e-mail notification window and binds it to a new EmailNotificationsViewModel, which
 * carries all of its behaviour; the code-behind holds no other logic.
 */
using P2FChildWindow;

namespace Print2Fax.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using Telerik.Windows.Documents;
    using Telerik.Windows.Documents.FormatProviders.Html;

    /// <summary>
    /// Interaction logic for EmailNotifications.xaml
    /// </summary>
    public partial class EmailNotifications
    {
        public EmailNotifications()
        {
            InitializeComponent();
            this.DataContext = new ViewModels.EmailNotificationsViewModel();
        }
    }
}
