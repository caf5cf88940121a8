using log4net;
using JalvaTra;
using P2FDataAccess;
using P2FModels;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Print2Fax.ViewModels
{
    /// <summary>
    /// Sends queued fax messages one at a time and writes each result into the matching entry of
    /// GlobalData.SendingFaxRecipients, shown in a copyable grid.
    /// </summary>
    public class SendingFaxViewModel : BindableBase
    {
        #region "Private Variables"

        // Date time format.
        private const string dateTimeFormat = "M/d/yy h:mm tt";

        private SubscriptionToken subscriptionToken;

        private DelegateCommand<Views.SendingFax> onLoadWindowCommand;

        /// <summary>
        /// DataTable Storing the Sending Faxes.
        /// </summary>
        private DataTable contacts;

        /// <summary>
        /// Logger to maintain the logs on file.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(SendingFaxViewModel));

        /// <summary>
        /// IEventAggregator Instance to Publish And Subscribe the Event .
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Holds the list of all Messages as IMessage.
        /// </summary>
        private List<IMessage> messageList = new List<IMessage>();

        /// <summary>
        /// Holds the singel contact .
        /// </summary>
        private Contact contact;

        /// <summary>
        /// Holds the reference of SendingFax Window.
        /// </summary>
        private Views.SendingFax window;

        /// <summary>
        /// Holds the Property.
        /// </summary>
        private bool isJobNumber = false;

        /// <summary>
        /// Holds the busy status.
        /// </summary>
        private bool isBusy;

        #endregion"Private Variables"

        #region Constructor

        public SendingFaxViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            CloseCommand = new DelegateCommand<Window>(RaiseCloseCommand);
            CopyCommand = new DelegateCommand<GridViewRow>(RaiseCopyCommand);
            CopyAllCommand = new DelegateCommand<RadGridView>(RaiseCopyAllCommand);

            Contacts = new DataTable();
            Contact = new Contact();
            // Only SendingFaxEvent keeps a token; it and the busy event drop their subscriptions
            // in their handlers, while the book event stays subscribed for the life of this
            // instance.
            subscriptionToken = _eventAggregator.GetEvent<SendingFaxEvent>().Subscribe(GetMessageNotification);
            _eventAggregator.GetEvent<SendingFaxBookEvent>().Subscribe(GetSelectedCotactsForSendFax);
            _eventAggregator.GetEvent<SendingNotificationFaxEvent>().Subscribe(UpdateBusyStatus);
        }

        #endregion Constructor

        #region Properties

        public DelegateCommand<Window> CloseCommand { get; set; }

        public DelegateCommand<GridViewRow> CopyCommand { get; set; }

        public DelegateCommand<RadGridView> CopyAllCommand { get; set; }

        /// <summary>
        /// Gets or sets IsBusy.
        /// </summary>
        public bool IsBusy
        {
            get { return this.isBusy; }
            set { this.SetProperty(ref this.isBusy, value); }
        }

        /// <summary>
        /// Gets or Sets IsJobNumber.
        /// </summary>
        public bool IsJobNumber
        {
            get
            {
                return isJobNumber;
            }
            set
            {
                SetProperty(ref isJobNumber, value);
            }
        }

        /// <summary>
        /// Gets or Sets Contact.
        /// </summary>
        public Contact Contact
        {
            get
            {
                return contact;
            }
            set
            {
                SetProperty(ref contact, value);
            }
        }

        /// <summary>
        /// Gets or Sets Contacts in DataTable.
        /// </summary>
        public DataTable Contacts
        {
            get
            {
                return contacts;
            }
            set
            {
                SetProperty(ref contacts, value);
            }
        }

        /// <summary>
        /// Gets sendingFaxStatus.
        /// </summary>
        public ObservableCollection<Contact> SendingFaxStatus
        {
            get
            {
                // A new collection is built on every read, so the grid only shows changes after a
                // SendingFaxStatus property change is raised.
                return new ObservableCollection<Contact>(GlobalData.SendingFaxRecipients);
            }
        }

        /// <summary>
        /// Gets the Load Window Command.
        /// </summary>
        public DelegateCommand<Views.SendingFax> OnLoadWindowCommand
        {
            get
            {
                if (onLoadWindowCommand == null)
                {
                    onLoadWindowCommand = new DelegateCommand<Views.SendingFax>(OnLoaded);
                }

                return onLoadWindowCommand;
            }
        }

        #endregion Properties

        #region Private Methods

        /// <summary>
        /// Updates the Busy Status.
        /// </summary>
        /// <param name="obj">boolean object.</param>
        private void UpdateBusyStatus(object obj)
        {
            // The payload must be a boxed bool; any other type throws here.
            IsBusy = (bool)obj;
            if (!IsBusy)
            {
                // Once busy goes false, later busy notifications are ignored by this instance.
                _eventAggregator.GetEvent<SendingNotificationFaxEvent>().Unsubscribe(UpdateBusyStatus);
            }
        }

        /// <summary>
        /// OnLoading the Window.
        /// </summary>
        /// <param name="window">View Reference.</param>
        private void OnLoaded(Views.SendingFax window)
        {
            try
            {
                log.InfoFormat("Initiating the actions on start up.");
                // Only the TIFF transport shows job numbers; every other transport hides them.
                if (TransportType.TIFF.ToString() == ConfigSettings.TransportType.ToString())
                {
                    IsJobNumber = true;
                }
                else if (TransportType.EModal.ToString() == ConfigSettings.TransportType.ToString())
                {
                    IsJobNumber = false;
                }
                else
                {
                    IsJobNumber = false;
                }

                // A null window keeps any earlier reference; Load still runs, and a failed send
                // would then fail on a null window when the send dialog is off.
                if (window != null)
                {
                    this.window = window;
                }

                Load();
            }
            catch
            {
                throw;
            }
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Refreshes the sending fax status list.
        /// </summary>
        /// <param name="param">Event parameter.</param>
        public void GetSelectedCotactsForSendFax(object param)
        {
            // Raised after each send result so the grid rebuilds from the updated recipients.
            OnPropertyChanged("SendingFaxStatus");
        }

        /// <summary>
        /// Raises the copy command.
        /// </summary>
        /// <param name="row">Contains the Contact being copied.</param>
        public void RaiseCopyCommand(GridViewRow row)
        {
            try
            {
                if ((row == null) || (row.Item == null))
                {
                    return;
                }

                log.InfoFormat("Copying selected fax status.");
                var contact = row.Item as Contact;
                if (contact != null)
                {
                    // Columns are tab separated so they paste as cells; only the completion time
                    // uses the fixed invariant format, e.g. 3/7/24 2:05 PM.
                    System.Windows.Clipboard.SetDataObject(string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", contact.Name, contact.Faxnumber, contact.Jobnumber, contact.Status, contact.Scheduledon, contact.Completedon.ToString(dateTimeFormat, CultureInfo.InvariantCulture)), true);
                    row.GridViewDataControl.SelectedCells.Clear();
                    var radGridView = row.GridViewDataControl as RadGridView;
                    if (radGridView != null)
                    {
                        var rowIndex = radGridView.Items.IndexOf(contact);
                        // Selects every column of the copied row so the highlight matches what
                        // went to the clipboard.
                        radGridView.SelectCellRegion(new CellRegion(0, rowIndex, radGridView.Columns.Count, 1));
                    }

                    log.InfoFormat("Copied successfully.");
                }
            }
            catch (Exception ex)
            {
                log.Error("Error occurs when copying selected row to Clipboard", ex);
            }
        }

        /// <summary>
        /// Hack a Applcation DoEvents, used when we are running long running 
        /// task in events on UI thread.
        /// </summary>
        public void ApplicationDoEvents()
        {
            DoEvents();
        }

        /// <summary>
        /// Hack a Applcation DoEvents, used when we are running long running 
        /// task in events on UI thread.
        /// </summary>
        private static void DoEvents()
        {
            // Runs a nested dispatcher frame until queued work above Background priority has run,
            // letting the window repaint before the blocking send loop.
            DispatcherFrame frame = new DispatcherFrame(true);

            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate (object arg)
            {
                DispatcherFrame fr = arg as DispatcherFrame;
                fr.Continue = false;
            }, frame);

            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Sending the fax to the Fax recipients.
        /// </summary>
        public void Load()
        {
            string jobNo = "";
            try
            {
                log.DebugFormat(">>> {0}", "SendingFaxLoad");

                log.Info("Submitting faxes");
                // The window is painted before sending starts, since the loop below blocks the UI
                // thread.
                ApplicationDoEvents();
                int i = 0;
                Cursor.Current = Cursors.WaitCursor;
                // Iterating through the Messages List
                foreach (var msg in messageList)
                {
                    // Messages and recipients are paired by index; messages beyond the recipient
                    // count are not sent.
                    if (GlobalData.SendingFaxRecipients.Count <= i)
                    {
                        break;
                    }

                    if (!string.IsNullOrEmpty(msg.RecipientName))
                    {
                        log.Info("Name: " + msg.RecipientName + " Fax Number: " + msg.FaxNumber);
                    }
                    else
                    {
                        log.Info("Fax Number: " + msg.FaxNumber);
                    }

                    if (!msg.Send())
                    {
                        // With the send dialog turned off the window may not be visible yet, so a
                        // failure brings it to the front to show the error.
                        if (!ConfigSettings.DisplaySendDialog)
                        {
                            window.Topmost = true;
                            window.Show();
                            window.WindowState = WindowState.Normal;
                        }

                        GlobalData.SendingFaxRecipients[i].Jobnumber = string.Empty;
                        // This exact error text gets a short status; any other error keeps the
                        // full message.
                        if (msg.LastError == "Error sending fax. Error Code: -5014 Error String: ERROR: Invalid Fax Number")
                        {
                            GlobalData.SendingFaxRecipients[i].Status = ContactStatus.Failed.ToString() + ": Invalid Fax Number";
                        }
                        else
                        {
                            GlobalData.SendingFaxRecipients[i].Status = ContactStatus.Failed.ToString() + " " + msg.LastError;
                        }

                        // Each recipient's completion time is taken when its own send returns.
                        GlobalData.SendingFaxRecipients[i].Completedon = DateTime.Now;
                        _eventAggregator.GetEvent<SendingFaxBookEvent>().Publish(null);
                        log.Info("Fax Failed: " + msg.LastError);
                    }
                    else
                    {
                        log.Info("Submitted");
                        // Only the last job id is kept; with an empty list jobNo stays empty.
                        jobNo = string.Empty;
                        foreach (var jobId in msg.JobIdList)
                        {
                            jobNo = jobId;
                        }

                        GlobalData.SendingFaxRecipients[i].Jobnumber = Helpers.Print2FaxHelper.ConvertJobNumber(jobNo);
                        GlobalData.SendingFaxRecipients[i].Status = ContactStatus.Sent.ToString();
                        // Each recipient's completion time is taken when its own send returns.
                        GlobalData.SendingFaxRecipients[i].Completedon = DateTime.Now;
                        _eventAggregator.GetEvent<SendingFaxBookEvent>().Publish(null);
                    }

                    i++;
                }

                // When an exception is thrown, the catch resets the cursor instead.
                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                log.Error(ex);
                Messages.ShowErrorMessage(ex.Message, false);
            }
            finally
            {
                // Clean up files..
                foreach (var msg in messageList)
                {
                    Utils.CleanupFiles(new List<string>(msg.FileList));
                }

                log.DebugFormat("<<< {0}", "SendingFaxLoad");
            }
        }

        /// <summary>
        /// Initializes the list for a single message.
        /// </summary>
        /// <param name="message">Attachment file object.</param>
        public void Initialize(IMessage message)
        {
            log.InfoFormat("Adding message.");
            messageList.Add(message);
        }

        /// <summary>
        /// Initializes the Lists of Messages Objects.
        /// </summary>
        /// <param name="messages">List of Attachment file objects.</param>
        public void Initialize(List<IMessage> messages)
        {
            // Replaces the whole queue instead of appending, and the passed list itself is kept.
            messageList = messages;
        }

        /// <summary>
        /// Called when a SendingFaxEvent is published.
        /// </summary>
        /// <param name="param">A single message or a list of messages.</param>
        public void GetMessageNotification(object param)
        {
            if (param != null)
            {
                if (param is IMessage)
                {
                    Initialize(param as IMessage);
                }
                else
                {
                    // A payload that is neither IMessage nor a List<IMessage> becomes null here
                    // and replaces the queue.
                    Initialize(param as List<IMessage>);
                }
            }

            // Unsubscribes even when the payload was null, so only the first event is ever
            // handled.
            _eventAggregator.GetEvent<SendingFaxEvent>().Unsubscribe(subscriptionToken);
        }

        /// <summary>
        /// Called when the CopyAllCommand is executed .
        /// </summary>
        /// <param name="gridView">contains the gridview being copied.</param>
        private void RaiseCopyAllCommand(RadGridView gridView)
        {
            if (gridView != null)
            {
                // Selects every row so the highlight shows what was copied.
                gridView.SelectAll();
                DataItemCollection items = gridView.Items;
                StringBuilder text = new StringBuilder();
                foreach (var row in items)
                {
                    // The grid items are assumed to be Contact; any other item type makes userData
                    // null and throws.
                    Contact userData = row as Contact;
                    string line = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", userData.Name, userData.Faxnumber, userData.Jobnumber, userData.Status, userData.Scheduledon, userData.Completedon.ToString(dateTimeFormat, CultureInfo.InvariantCulture));
                    text.AppendLine(line);
                }

                System.Windows.Clipboard.SetDataObject(text.ToString(), true);
            }
        }

        /// <summary>
        /// Called when the CloseCommand is executed .
        /// </summary>
        /// <param name="win">contains the window being closed</param>
        private void RaiseCloseCommand(Window win)
        {
            win.Close();
        }

        #endregion Public Methods
    }
}
