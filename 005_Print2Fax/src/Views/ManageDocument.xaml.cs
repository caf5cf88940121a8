using P2FChildWindow;

namespace Print2Fax.Views
{
    /// <summary>
    /// Interaction logic for ManageDocument.xaml
    /// </summary>
    public partial class ManageDocument
    {
        /// <summary>
        /// Only builds the XAML-defined window; no code-behind logic.
        /// </summary>
        public ManageDocument()
        {
            InitializeComponent();
        }
    }
}
