/*
 * A child window whose code-behind only builds the XAML-defined content. It sets no data context
 * of its own.
 */
namespace Print2Fax.Views
{
    using P2FChildWindow;

    /// <summary>
    /// Interaction logic for ProcessingDocuments.xaml
    /// </summary>
    public partial class ProcessingDocuments : ChildWindow
    {
        #region Public Constructor

        public ProcessingDocuments()
        {
            this.InitializeComponent();
        }

        #endregion Public Constructor
    }
}
