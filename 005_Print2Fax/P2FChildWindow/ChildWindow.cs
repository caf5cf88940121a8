using System.Windows;

namespace P2FChildWindow
{
    /// <summary>
    /// The answer a dialog's view model records before it closes the window.
    /// </summary>
    public enum DialogResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No
    }

    /// <summary>
    /// The program's base window: shown modally, it keeps the user's answer in UserDialogResult.
    /// </summary>
    public class ChildWindow : Window
    {
        public P2FChildWindow.DialogResult UserDialogResult { get; set; }

        /// <summary>
        /// Shows the window modally and returns the answer once it is closed.
        /// </summary>
        public P2FChildWindow.DialogResult ShowDialogWindow()
        {
            UserDialogResult = P2FChildWindow.DialogResult.None;
            ShowDialog();
            return UserDialogResult;
        }

        /// <summary>
        /// As ShowDialogWindow(), with or without a taskbar button.
        /// </summary>
        public P2FChildWindow.DialogResult ShowDialogWindow(bool showInTaskbar)
        {
            ShowInTaskbar = showInTaskbar;
            return ShowDialogWindow();
        }
    }
}
