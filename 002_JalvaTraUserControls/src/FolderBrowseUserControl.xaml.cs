/*
 * Lets the user pick a CSV or Excel file through a Windows Forms open dialog and exposes the
 * chosen path as the SelectedPath dependency property. The browse button and the ShowFileDialog
 * action both run the same dialog method. A confirmed choice goes through the SelectedPath setter,
 * which stores the value, copies it into a static field shared by every instance and raises
 * PathChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalvaTra.UserControls
{
    /// <summary>
    /// Interaction logic for FolderBrowseUserControl.xaml
    /// </summary>
    public partial class FolderBrowseUserControl : UserControl
    {
        public static readonly DependencyProperty SelectedPathProperty;
        /// <summary>
        /// Static, so SelectedPathName on any instance returns the last path set through any
        /// instance's SelectedPath property.
        /// </summary>
        private static string selectedPathName;
        public static readonly DependencyProperty ShowFileDialogProperty = DependencyProperty.Register("ShowFileDialog", typeof(Action), typeof(FolderBrowseUserControl), new PropertyMetadata(null));
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Exposes the dialog as an action so callers can open it without the button; this runs
            // on each template application and replaces any earlier value.
            this.ShowFileDialog = this.ShowFileDialogWin;
        }
        
        static FolderBrowseUserControl()
        {
            SelectedPathProperty = DependencyProperty.Register("SelectedPath", typeof(String), typeof(FolderBrowseUserControl), new UIPropertyMetadata(null));
        }


        /// <summary>
        /// SelectedPath?
        /// </summary>
        public static string SelectedPathName
        {
            get { return FolderBrowseUserControl.selectedPathName; }
            set { FolderBrowseUserControl.selectedPathName = value; }
        }

        /// <summary>
        /// SelectedPath
        /// </summary>
        public String SelectedPath
        {
            get { return (String)this.GetValue(SelectedPathProperty); }
            set
            {
                // Only assignments through this CLR property reach the static copy and the event;
                // a binding or a direct SetValue on SelectedPathProperty updates the value without
                // them.
                this.SetValue(SelectedPathProperty, value);
                SelectedPathName = value;


                if (this.PathChanged != null)
                {
                    this.PathChanged(this, new PathChangedEventArgs() { value = value });
                }
            }
        }
        /// <summary>
        /// this show the file explorer
        /// </summary>
		public System.Action ShowFileDialog
        {
            get { return (System.Action)GetValue(ShowFileDialogProperty); }
            set { SetValue(ShowFileDialogProperty, value); }
        }

        public event PathChangedEventHandler PathChanged;
        public FolderBrowseUserControl()
        {
            this.InitializeComponent();
        }

        private void buttonbrowse_Click(object sender, RoutedEventArgs e)
        {
            ShowFileDialogWin();
        }

        private void ShowFileDialogWin()
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "Excel and CSV|*.csv;*.xls;*.xlsx";
            // Cancelling the dialog leaves SelectedPath unchanged and raises no PathChanged.
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SelectedPath = openFileDialog.FileName;
            }
        }
    }
}
