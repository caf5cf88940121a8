/*
 * Main send-fax window that lives on behind a Windows Forms tray icon: closing it only hides it,
 * and the tray menu or a double-click on the icon brings it back. The constructor builds the tray
 * icon and its context menu, in which only Open Print2Fax and Exit are visible. Both the close
 * handler and Exit check the view model held in GlobalData for entered recipient data or
 * documents, and ask for confirmation before discarding them. Only Exit ends the process: it stops
 * the printer capture, deletes old TIF files, hides the tray icon and shuts the application down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

using Microsoft.Win32;

using Print2Fax.Properties;
using Print2Fax;
using Print2Fax.ViewModels;

using P2FChildWindow;
using P2FDataAccess;
using P2FModels;
using log4net;
using log4net.Config;

namespace Print2Fax.Views
{
    /// <summary>
    /// The MainWindow class inherits from ChildWindow.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// The tray menu, status strip and panel are Windows Forms controls, created in the
        /// constructor rather than declared in XAML.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip SendFaxMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem AboutMenuItem;
        private System.Windows.Forms.StatusStrip SendFaxStatusStrip;
        private System.Windows.Forms.ToolStripMenuItem ExitMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem PreferencesMenuItem;
        private System.Windows.Forms.Panel panelImagePreview;
        /// <summary>
        /// Logger for this window, assigned in the constructor and used by the open, close, taskbar
        /// and exit paths.
        /// </summary>
        private ILog log;
        /// <summary>
        /// Tray icon that stays visible while the window is hidden; Exit clears Visible before
        /// shutdown so the icon leaves the notification area.
        /// </summary>
        private System.Windows.Forms.NotifyIcon SendFaxIcon = new System.Windows.Forms.NotifyIcon();
        private System.Windows.Forms.ToolStripMenuItem Print2FaxMenuItem = new System.Windows.Forms.ToolStripMenuItem();

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            //Required for designer support 
            InitializeComponent();

            // The logger is obtained before the tray setup, so the handlers wired below can log
            // once they run.
            log = log4net.LogManager.GetLogger(typeof(MainWindow));

            #region Send Fax Tray Icon
            // The tray icon and its menu items are Windows Forms objects, so their Click and
            // MouseDoubleClick handlers are EventHandler delegates rather than WPF routed events.
            this.SendFaxIcon = new System.Windows.Forms.NotifyIcon();
            this.SendFaxMenuStrip = new System.Windows.Forms.ContextMenuStrip();

            this.Print2FaxMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.PreferencesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.AboutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ExitMenuItem = new System.Windows.Forms.ToolStripMenuItem();

            this.SendFaxStatusStrip = new System.Windows.Forms.StatusStrip();

            this.panelImagePreview = new System.Windows.Forms.Panel();
            // 
            // Print2FaxMenuItem
            // 
            this.Print2FaxMenuItem.Name = "Print2FaxMenuItem";
            // Sizes here are Windows Forms pixel sizes, width then height, so each menu item is
            // 154 by 22.
            this.Print2FaxMenuItem.Size = new System.Drawing.Size(154, 22);
            this.Print2FaxMenuItem.Text = "Open Print2Fax";
            this.Print2FaxMenuItem.Click += new System.EventHandler(Print2FaxMenuItem_Click);
            // 
            // SendFaxIcon
            // 
            this.SendFaxIcon.Icon = new System.Drawing.Icon(System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\Resources\application.ico");
            // Setting Visible puts the icon in the notification area straight away, before the
            // window itself is shown.
            this.SendFaxIcon.Visible = true;
            this.SendFaxIcon.ContextMenuStrip = this.SendFaxMenuStrip;
            // The icon finally shown is the embedded application resource; this assignment
            // replaces the one read from the Resources folder beside the executable.
            this.SendFaxIcon.Icon = Properties.Resources.application;
            this.SendFaxIcon.Text = "Print2Fax - double click to Send Fax";
            this.SendFaxIcon.Visible = true;
            // A double-click on the tray icon goes through OpenPrint2Fax, the same path as the
            // Open Print2Fax menu item.
            this.SendFaxIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.SendFaxIcon_MouseDoubleClick);

            // 
            // SendFaxMenuStrip
            // 
            this.SendFaxMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Print2FaxMenuItem,
            this.toolStripSeparator2,
            this.PreferencesMenuItem,
            this.toolStripSeparator1,
            this.AboutMenuItem,
            this.ExitMenuItem});
            // The menu order is Open, separator, Settings, separator, About, Exit; because both
            // separators, Settings and About are hidden below, the user sees only Open Print2Fax
            // and Exit.
            this.SendFaxMenuStrip.Name = "SendFaxMenuStrip";
            this.SendFaxMenuStrip.Size = new System.Drawing.Size(155, 104);
            // 
            // Print2FaxMenuItem
            // 
            this.Print2FaxMenuItem.Name = "Print2FaxMenuItem";
            this.Print2FaxMenuItem.Size = new System.Drawing.Size(154, 22);
            this.Print2FaxMenuItem.Text = "Open Print2Fax";
            this.Print2FaxMenuItem.Click += new System.EventHandler(this.Print2FaxMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(151, 6);
            this.toolStripSeparator2.Visible = false;
            // 
            // PreferencesMenuItem
            // 
            this.PreferencesMenuItem.Name = "PreferencesMenuItem";
            this.PreferencesMenuItem.Size = new System.Drawing.Size(154, 22);
            this.PreferencesMenuItem.Text = "Settings";
            // Settings is hidden but keeps its Click handler, so making it visible again is enough
            // to bring the settings window back into the menu.
            this.PreferencesMenuItem.Visible = false;
            this.PreferencesMenuItem.Click += new System.EventHandler(this.PreferencesMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(151, 6);
            this.toolStripSeparator1.Visible = false;
            // 
            // AboutMenuItem
            // 
            this.AboutMenuItem.Name = "AboutMenuItem";
            this.AboutMenuItem.Size = new System.Drawing.Size(154, 22);
            this.AboutMenuItem.Text = "&About";
            // About is hidden the same way and stays wired to its handler.
            this.AboutMenuItem.Visible = false;
            this.AboutMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // ExitMenuItem
            // 
            this.ExitMenuItem.Name = "ExitMenuItem";
            this.ExitMenuItem.Size = new System.Drawing.Size(154, 22);
            this.ExitMenuItem.Text = "E&xit";
            // Exit goes through Exit(), which can still be cancelled by the user's answer to the
            // data-loss prompt.
            this.ExitMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // SendFaxStatusStrip
            // 
            this.SendFaxStatusStrip.AutoSize = false;
            this.SendFaxStatusStrip.BackColor = System.Drawing.Color.White;
            this.SendFaxStatusStrip.Location = new System.Drawing.Point(20, 498);
            this.SendFaxStatusStrip.Name = "SendFaxStatusStrip";
            this.SendFaxStatusStrip.Size = new System.Drawing.Size(930, 15);
            this.SendFaxStatusStrip.SizingGrip = false;
            this.SendFaxStatusStrip.Stretch = false;
            this.SendFaxStatusStrip.TabIndex = 1;
            #endregion
        }
        /// <summary>
        /// True when the application holds any window of type T, whether it is shown or hidden.
        /// </summary>
        private bool IsWindowOpen<T>()
        {
            return Application.Current.Windows.OfType<T>().Any();
        }

        /// <summary>
        /// Closes the other open windows.
        /// </summary>
        private void CloseOtherWindows()
        {
            // For each of the four child window types, only the first instance found is closed;
            // the same check-then-close step repeats for each type.
            if (IsWindowOpen<AddAddressBook>())
                Application.Current.Windows.OfType<AddAddressBook>().FirstOrDefault().Close();

            if (IsWindowOpen<Settings>())
                Application.Current.Windows.OfType<Settings>().FirstOrDefault().Close();

            if (IsWindowOpen<AddCoverPage>())
                Application.Current.Windows.OfType<AddCoverPage>().FirstOrDefault().Close();

            if (IsWindowOpen<AddressBooks>())
                Application.Current.Windows.OfType<AddressBooks>().FirstOrDefault().Close();
        }

        /// <summary>
        /// Call the exit function.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Exit();
        }

        /// <summary>
        /// Call the corresponding function to display the about dialog.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // An existing About window is reused: Topmost is set before Show so a hidden or
            // covered one comes back on top; only when none exists is a new one created.
            var windowAbout = Application.Current.Windows.OfType<About>().FirstOrDefault();

            if (windowAbout != null)
            {
                windowAbout.Topmost = true;
                windowAbout.Show();
            }
            else
            {
                var about = new Print2Fax.Views.About();
                about.Show();
            }
        }

        /// <summary>
        /// Call the corresponding function to display the settings dialog.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void PreferencesMenuItem_Click(object sender, EventArgs e)
        {
            // Same reuse rule as About, applied to the Settings window.
            var windowSetting = Application.Current.Windows.OfType<Settings>().FirstOrDefault();

            if (windowSetting != null)
            {
                windowSetting.Topmost = true;
                windowSetting.Show();
            }
            else
            {
                var settings = new Print2Fax.Views.Settings();
                settings.Show();
            }
        }
        /// <summary>
        /// Call the corresponding function to open the print2fax application.
        /// </summary>
        internal void OpenPrint2Fax()
        {
            // Bring the window to the top
            try
            {
                // The window opens only after the application has finished loading and the license
                // agreement has been accepted. It also stays closed while a ChooseEmailProfile
                // window exists; in each of these cases the call does nothing.
                if (GlobalData.IsApplicationLoaded && ConfigSettings.AgreeLicenseAgreement)
                {
                    if(!IsWindowOpen<ChooseEmailProfile>())
                    {
                        Show();
                        Activate();
                        // Show and Activate leave a minimized window minimized, so the state is
                        // restored to Normal here.
                        if (WindowState == WindowState.Minimized)
                            WindowState = WindowState.Normal;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged as warnings and not rethrown, so a failed tray click does
                // not reach the Windows Forms event loop.
                log.Warn(ex.Message, ex);
            }
        }

        /// <summary>
        /// Handles the Click event of the Print2FaxMenuItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void Print2FaxMenuItem_Click(object sender, System.EventArgs e)
        {
            OpenPrint2Fax();
        }
        /// <summary>
        /// Called when [tray clicked].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
        private void SendFaxIcon_MouseDoubleClick(object sender, System.EventArgs e)
        {
            OpenPrint2Fax();
        }
        #region Public methods

        /// <summary>
        /// Handles the Closing event of the windowmain control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void windowmain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                log.DebugFormat(">>> {0}", "Closing");

                // The view model comes from GlobalData, not from DataContext, so this handler
                // relies on it having been stored there first.
                MainWindowViewModel printViewModel = GlobalData.MainWindowViewModel as MainWindowViewModel;
                // Any of a recipient name, company or fax number, a document, or an entry in the
                // recipients list counts as entered data that needs confirmation.
                if
                (
                    !string.IsNullOrEmpty(printViewModel.ContactRecipient.Name) ||
                    !string.IsNullOrEmpty(printViewModel.ContactRecipient.Company) ||
                    !string.IsNullOrEmpty(printViewModel.ContactRecipient.Faxnumber) ||
                    GlobalData.Documents.Count > 0 ||
                    printViewModel.Recipients.Count > 0 
                )
                {
                    // On yes, child windows are closed and the form is cleared and cancelled.
                    // e.Cancel is set in every branch, so the window is never actually closed
                    // here; it is hidden or kept.
                    if (Messages.Confirmation("Are you sure you wish to cancel, the dialog has data inserted?"))
                    {
                        CloseOtherWindows();
                        printViewModel.ClearControls(true);
                        printViewModel.Cancel();
                        e.Cancel = true;
                        Hide();
                    }
                    else
                    {
                        // On no, the window stays and is restored from minimized, so the user can
                        // see the data they chose to keep.
                        if (WindowState == WindowState.Minimized)
                            WindowState = WindowState.Normal;
                        e.Cancel = true;
                    }
                }
                else
                {
                    // With no data there is nothing to confirm; the child windows close and the
                    // window is hidden, as in the confirmed case but without clearing controls.
                    CloseOtherWindows();
   
                    e.Cancel = true;
                    
                    printViewModel.Cancel();       
                  
                    Hide();
                }
            }
            finally
            {
                log.DebugFormat("<<< {0}", "Closing");
            }
        }

        /// <summary>
        /// Shows the window in its normal state when it is not already in that state.
        /// </summary>
        public void TaskBarDoubleClick()
        {
            try
            {
                log.DebugFormat(">>> {0}", "TaskBarDoubleClick");
                // Acts only when the window is not Normal, so both Minimized and Maximized are
                // turned into Normal; an already normal window is left alone.
                if (WindowState != WindowState.Normal)
                {
                    // Without the accepted license agreement, the window is not shown from the
                    // taskbar either.
                    if (ConfigSettings.AgreeLicenseAgreement)
                    {
                        Show();
                        WindowState = WindowState.Normal;
                    }
                }
            }
            finally
            {
                log.DebugFormat("<<< {0}", "TaskBarDoubleClick");
            }
        }

        /// <summary>
        /// Exits this instance.
        /// </summary>
        public void Exit()
        {
            try
            {
                MainWindowViewModel printViewModel = GlobalData.MainWindowViewModel as MainWindowViewModel ;
                // Unlike the close handler, this check does not look at the recipients list, so
                // recipients alone do not trigger the prompt on exit.
                if (!string.IsNullOrEmpty(printViewModel.ContactRecipient.Name) ||
                    !string.IsNullOrEmpty(printViewModel.ContactRecipient.Company) ||
                    !string.IsNullOrEmpty(printViewModel.ContactRecipient.Faxnumber) ||
                    GlobalData.Documents.Count > 0)
                {
                    log.DebugFormat("Displaying warning that data was inserted, are you sure you wish to exit?");

                    if (Messages.Confirmation(
                        "Are you sure you wish to cancel, the dialog has data inserted?"))
                    {
                        // Once the user confirms, the tray icon is hidden and the form is cleared
                        // before the shutdown steps below run.
                        SendFaxIcon.Visible = false;
                        printViewModel.ClearControls(true);
                    }
                    else
                    {
                        if (WindowState == WindowState.Minimized)
                            WindowState = WindowState.Normal;
                        // Returning here skips the capture stop, file cleanup and shutdown; the
                        // finally block still writes the closing log line.
                        return;
                    }
                }
                // Capture is stopped only when a printer driver object exists in the view model.
                if(printViewModel.BiPrnDrv != null)
                    printViewModel.BiPrnDrv.StopCapture();                
                // Old TIF files are deleted through the document service before the application
                // shuts down.
                DocumentService.DeleteOldTIF();
                log.DebugFormat("User selected to exit, closing application...");
                // Hidden on every exit, with or without entered data, so no stale tray icon stays.
                SendFaxIcon.Visible = false;
                Application.Current.Shutdown();
            }
            finally
            {
                log.DebugFormat("<<< {0}", "Exit");
            }
        }
         
        #endregion  
    }
}
