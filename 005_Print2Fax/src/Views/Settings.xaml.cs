/*
 * Shows the settings child window with a new SettingsViewModel as its data context. No load
 * command is wired up here.
 */
using P2FChildWindow;

namespace Print2Fax.Views
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : ChildWindow
    {
        #region Public Constructor

        public Settings()
        {
            this.InitializeComponent();
            this.DataContext = new ViewModels.SettingsViewModel();
        }

        #endregion Public Constructor
    }
}
