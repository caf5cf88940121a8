/*
 * Shows the application's modal pop-ups: a WinForms message box owned by a tiny topmost helper
 * form, and WPF Alert and ConfirmationPopup windows driven by view models. Each Messages method
 * builds a fresh view model, fills in its message and title, creates the window, sets it as the
 * DataContext, then sets taskbar visibility, focus, topmost and owner before blocking in
 * ShowDialogWindow. The confirmation methods read IsYes, and in one case IsChecked, from the view
 * model only after ShowDialogWindow returns, because the popup records the user's choice there.
 * InstallResult is a plain holder for installation details.
 */
using Print2Fax.ViewModels;
using Print2Fax.Views;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace Print2Fax
{
    /// <summary>
    /// The two shorter Show overloads pass through to the three-argument one, defaulting to an
    /// empty title and an OK button.
    /// </summary>
    public static class ConfirmationMessageBox
    {
        public static System.Windows.Forms.DialogResult Show(string message)
        {
            return Show(message, string.Empty, System.Windows.Forms.MessageBoxButtons.OK);
        }

        public static System.Windows.Forms.DialogResult Show(string message, string title)
        {
            return Show(message, title, System.Windows.Forms.MessageBoxButtons.OK);
        }

        /// <summary>
        /// The message box is given a shown, topmost helper form as its owner so it comes up in
        /// front of other windows. For example, Show("Saved") shows an OK box with an asterisk icon
        /// and an empty title, and returns DialogResult.OK when the user clicks OK.
        /// </summary>
        public static System.Windows.Forms.DialogResult Show(string message, string title,
                                                         System.Windows.Forms.MessageBoxButtons buttons)
        {
            // A 1x1 size with a manual start position keeps the helper form from showing as a
            // visible window of its own.
            System.Windows.Forms.Form form = new System.Windows.Forms.Form();
            form.Size = new System.Drawing.Size(1, 1);
            form.StartPosition = System.Windows.Forms.FormStartPosition.Manual;

            // The helper form's location is taken from the virtual screen bounds plus 10 pixels.
            System.Drawing.Rectangle rect = System.Windows.Forms.SystemInformation.VirtualScreen;
            form.Location = new System.Drawing.Point(rect.Bottom + 10, rect.Right + 10);
            form.Show();
            form.Focus();
            form.BringToFront();
            form.TopMost = true;
            var result =System.Windows.Forms.MessageBox.Show(form, message, title, buttons, System.Windows.Forms.MessageBoxIcon.Asterisk);

            // MessageBox.Show blocks until the user answers, so disposing the helper form here
            // happens only after the box has closed.
            form.Dispose();
            return result;
        }
    }
    /// <summary>
    /// The constructor sets IsInstalled to false and Version to an empty string; Publisher and
    /// UninstallString stay null until assigned.
    /// </summary>
    public class InstallResult
    {
        public InstallResult()
        {
            IsInstalled = false;
            Version = string.Empty;
        }

        public bool IsInstalled { get; set; }

        public string Version { get; set; }

        public string Publisher { get; set; }

        public string UninstallString { get; set; }
    }
    public class Messages
    {


        /// <summary>
        /// Show the Warning Message
        /// </summary>
        public static void ShowWarningMessage(string message, bool showInTaskBar = false)
        {
            // Each call uses its own view model and Alert window, so no state is shared between
            // pop-ups.
            AlertViewModel alertViewModel = new AlertViewModel();
            alertViewModel.Message = message;
            alertViewModel.Title = "Warning";
            Alert alertPopup = new Alert();
            alertPopup.DataContext = alertViewModel;
            alertPopup.ShowInTaskbar = showInTaskBar;
            alertPopup.BringIntoView();

            // The main window becomes the owner only when the popup stays out of the taskbar; with
            // showInTaskBar true the popup stands alone with its own taskbar entry.
            if (!showInTaskBar && System.Windows.Application.Current.MainWindow != null)
            {
                alertPopup.Owner = System.Windows.Application.Current.MainWindow;
            }
            alertPopup.Topmost = true;
            // Focus is set before the dialog opens so that, once it opens, the OK button can take
            // Enter.
            alertPopup.okButton.Focus();

           

            alertPopup.ShowDialogWindow();
        }

        /// <summary>
        /// Show the Information Message
        /// </summary>
        public static void ShowInformationMessage(string message, bool showInTaskBar = false)
        {
            AlertViewModel alertViewModel = new AlertViewModel();
            alertViewModel.Message = message;
            alertViewModel.Title = "Information";
            Alert alertPopup = new Alert();
            alertPopup.DataContext = alertViewModel;
            alertPopup.ShowInTaskbar = showInTaskBar;
            alertPopup.BringIntoView();
            alertPopup.okButton.Focus();

            if (!showInTaskBar && System.Windows.Application.Current.MainWindow != null)
            {
                alertPopup.Owner = System.Windows.Application.Current.MainWindow;
            }
            alertPopup.Topmost = true;
            alertPopup.ShowDialogWindow();
        }

        public static void ShowInformationMessageWithHyperlink(string message, string hyperlinkmessage, string navigateURL, bool showInTaskBar = false)
        {
            // The lambda captures folderPath, and navigateURL is used as a local folder path, not
            // a web address.
            string folderPath = navigateURL;
            AlertViewModel alertViewModel = new AlertViewModel();
            alertViewModel.Message = message;
            alertViewModel.Title = "Information";
            Alert alertPopup = new Alert();
            alertPopup.DataContext = alertViewModel;
            alertPopup.ShowInTaskbar = showInTaskBar;
            alertPopup.BringIntoView();
            alertPopup.hyperLinkButton.Visibility = Visibility.Visible;
            alertPopup.hyperLinkButton.Content = hyperlinkmessage;
            // On a click, Explorer opens at the folder only if that directory exists; otherwise
            // the click does nothing and the alert stays open.
            alertPopup.hyperLinkButton.Click += new RoutedEventHandler((object o, RoutedEventArgs e) =>
            {
                if (Directory.Exists(folderPath))
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.Arguments = folderPath;
                    // Explorer is launched by full path under the Windows folder, with the folder
                    // passed as its argument.
                    startInfo.FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe");
                    Process.Start(startInfo);
                }
            });
            alertPopup.okButton.Focus();

            if (!showInTaskBar && System.Windows.Application.Current.MainWindow != null)
            {
                alertPopup.Owner = System.Windows.Application.Current.MainWindow;
            }
            alertPopup.Topmost = true;
            alertPopup.ShowDialogWindow();
        }

        /// <summary>
        /// Show the Information Message
        /// </summary>
        public static void ShowInformationMessage(string message, string buttonContent)
        {
            // Unlike the other overload, this one never shows in the taskbar, sets the owner
            // whenever a main window exists, and replaces the OK button's text with buttonContent.
            AlertViewModel alertViewModel = new AlertViewModel();
            alertViewModel.Message = message;
            alertViewModel.Title = "Information";
            Alert alertPopup = new Alert();
            alertPopup.DataContext = alertViewModel;
            alertPopup.ShowInTaskbar = false;
            alertPopup.BringIntoView();
            alertPopup.okButton.Content = buttonContent;
            alertPopup.okButton.Focus();

            if (System.Windows.Application.Current.MainWindow != null)
            {
                alertPopup.Owner = System.Windows.Application.Current.MainWindow;
            }
            alertPopup.Topmost = true;
            alertPopup.ShowDialogWindow();
        }

        /// <summary>
        /// Show the Error Message
        /// </summary>
        public static void ShowErrorMessage(string message, bool showInTaskBar = false)
        {
            AlertViewModel alertViewModel = new AlertViewModel();
            alertViewModel.Message = message;
            alertViewModel.Title = "Error";
            Alert alertPopup = new Alert();
            alertPopup.DataContext = alertViewModel;
            alertPopup.ShowInTaskbar = showInTaskBar;
            alertPopup.BringIntoView();
            alertPopup.okButton.Focus();
            alertPopup.Topmost = true;

            // The extra IsLoaded check matters because WPF throws InvalidOperationException when
            // Owner is set to a window that has not been shown yet, which can happen if an error
            // is raised during startup.
            if (!showInTaskBar && System.Windows.Application.Current.MainWindow != null && System.Windows.Application.Current.MainWindow.IsLoaded)
            {
                alertPopup.Owner = System.Windows.Application.Current.MainWindow;
            }

            alertPopup.ShowDialogWindow();
        }

        /// <summary>
        /// Show the Confirmation Message
        /// </summary>
        public static bool Confirmation(string message)
        {
            // The popup has no owner, a hidden checkbox, a width of 500 and stays topmost; the
            // return value is whatever IsYes holds once the dialog closes.
            ConfirmationPopupViewModel confirmViewModel = new ConfirmationPopupViewModel();
            confirmViewModel.Message = message;
            confirmViewModel.CheckBoxMessage = "I understand do not warn me again";
            ConfirmationPopup confirmPopup = new ConfirmationPopup() { Width = 500 };
            confirmPopup.checkbox.Visibility = Visibility.Collapsed;
            confirmPopup.DataContext = confirmViewModel;
            confirmPopup.ShowInTaskbar = false;
            confirmPopup.yesButton.Focus();
            confirmPopup.Topmost = true;
            confirmPopup.ShowDialogWindow();
            if (confirmViewModel.IsYes)
            {
                return true;
            }
            return false;
        }

        public static bool Confirmation(string message, bool checkboxVisibility, Window ownerWindow, out bool checkboxState)
        {
            // The checkbox is shown only when checkboxVisibility is true, yet checkboxState is
            // always read back, whether the user answered yes or no.
            ConfirmationPopupViewModel confirmViewModel = new ConfirmationPopupViewModel();
            confirmViewModel.Message = message;
            confirmViewModel.CheckBoxMessage = "I understand do not warn me again";
            ConfirmationPopup confirmPopup = new ConfirmationPopup();
            confirmPopup.checkbox.Visibility = checkboxVisibility ? Visibility.Visible : Visibility.Collapsed;
            confirmPopup.DataContext = confirmViewModel;
            confirmPopup.ShowInTaskbar = false;
            confirmPopup.Width = 500;
            confirmPopup.yesButton.Focus();

            // A null ownerWindow leaves the popup unowned; this overload does not set Topmost.
            if (ownerWindow != null)
            {
                confirmPopup.Owner = ownerWindow;
            }

            confirmPopup.ShowDialogWindow();
            // IsChecked must be read after ShowDialogWindow, since the user changes it while the
            // modal popup is open.
            checkboxState = confirmViewModel.IsChecked;
            if (confirmViewModel.IsYes)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool Confirmation(string message, Window ownerWindow)
        {
            // Same as the checkbox overload, but the checkbox is always hidden and its state is
            // not returned; only IsYes decides the result.
            ConfirmationPopupViewModel confirmViewModel = new ConfirmationPopupViewModel();
            confirmViewModel.Message = message;
            confirmViewModel.CheckBoxMessage = "I understand do not warn me again";
            ConfirmationPopup confirmPopup = new ConfirmationPopup();
            confirmPopup.checkbox.Visibility = Visibility.Collapsed;
            confirmPopup.DataContext = confirmViewModel;
            confirmPopup.ShowInTaskbar = false;
            confirmPopup.Width = 500;
            confirmPopup.yesButton.Focus();

            if (ownerWindow != null)
            {
                confirmPopup.Owner = ownerWindow;
            }

            confirmPopup.ShowDialogWindow();
            if (confirmViewModel.IsYes)
            {
                return true;
            }
            return false;
        }
    }
}
