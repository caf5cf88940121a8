/*
 * Edits per-send options: a reference code and, when the transport is the API service, an optional
 * delayed-send time. The constructor seeds the delay fields from GlobalData.OptionsModel, and the
 * load command copies the stored reference code into a fresh OptionsModel. The user then edits a
 * date, a 12-hour hour and minute, and an AM/PM choice. OK validates, writes the values back to
 * GlobalData.OptionsModel through Save and closes with DialogResult true, while Cancel closes with
 * false and writes nothing. UpdateScheduledDateTimeValues splits a DateTime into the edit fields
 * and GetScheduledDateTime joins them again, so the two must stay inverse.
 */
using log4net;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using P2FDataAccess;
using P2FModels;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Print2Fax.ViewModels
{
    public class OptionsViewModel : BindableBase
    {

        #region Data Members

        private static readonly ILog log = LogManager.GetLogger(typeof(OptionsViewModel));
        private readonly IEventAggregator _eventAggregator;

        private OptionsModel optionsModel;

        private bool enableDelaySend = false;
        private bool enableDelaySendOption = false;
        private DateTime scheduledDate = DateTime.Now;
        private DateTime selectableDateStart = DateTime.Now;
        private DateTime selectableDateEnd = DateTime.Now;
        /// <summary>
        /// These stay null until UpdateScheduledDateTimeValues runs. GetScheduledDateTime reads
        /// their Value, and every path that turns delay send on fills them first.
        /// </summary>
        private int? scheduledHour = null;
        private int? scheduledMinute = null;
        private string scheduledTimePeriod = string.Empty;

        #endregion


        #region Constructor

        public OptionsViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;

            OkCommand = new DelegateCommand<Window>(RaiseOkCommand);
            CancelCommand = new DelegateCommand<Window>(RaiseCancelCommand);

            OptionsModel = new OptionsModel();
            TimePeriodList = new List<string> { "AM", "PM" };
            ScheduledTimePeriod = "AM";

            // Delayed sending is offered only for the API service transport. For any other
            // transport both flags stay false, and Save stores DelaySendEnabled as false.
            if (ConfigSettings.TransportType == TransportType.APIService.ToString())
            {
                // The fields are set directly rather than through EnableDelaySend, so the setter's
                // reset to one hour ahead does not replace the stored schedule.
                enableDelaySend = GlobalData.OptionsModel.DelaySendEnabled;
                if (enableDelaySend)
                {
                    UpdateScheduledDateTimeValues(GlobalData.OptionsModel.ScheduledDateTime);
                }
                enableDelaySendOption = true;
            }
        }

        #endregion


        #region ICommand Implementations

        public DelegateCommand<Window> OkCommand { get; set; }
        public DelegateCommand<Window> CancelCommand { get; set; }

        #endregion

        #region Data Members

        public string FocusedOn { get { return focusedOn; } set { SetProperty(ref focusedOn, value); } }
        private string focusedOn;
        #endregion

        #region Properties

        public OptionsModel OptionsModel
        {
            get { return optionsModel; }
            set { SetProperty(ref optionsModel, value); }
        }

        public bool EnableDelaySend
        {
            get { return enableDelaySend; }
            set
            {
                SetProperty(ref enableDelaySend, value);
                // Every time this is set to true, even when it was already true, the schedule
                // resets to one hour from now. For example, at 14:20 the fields become today's
                // date, hour 3, minute 20, PM.
                if (enableDelaySend)
                {
                    UpdateScheduledDateTimeValues(DateTime.Now.AddHours(1));
                }
            }
        }

        public bool EnableDelaySendOption
        {
            get { return enableDelaySendOption; }
            set { SetProperty(ref enableDelaySendOption, value); }
        }

        public DateTime ScheduledDate
        {
            get { return scheduledDate; }
            set { SetProperty(ref scheduledDate, value); }
        }

        public DateTime SelectableDateStart
        {
            get { return selectableDateStart; }
            set { SetProperty(ref selectableDateStart, value); }
        }

        public DateTime SelectableDateEnd
        {
            get { return selectableDateEnd; }
            set { SetProperty(ref selectableDateEnd, value); }
        }

        public int? ScheduledHour
        {
            get { return scheduledHour; }
            set { SetProperty(ref scheduledHour, value); }
        }

        public int? ScheduledMinute
        {
            get { return scheduledMinute; }
            set { SetProperty(ref scheduledMinute, value); }
        }

        public string ScheduledTimePeriod
        {
            get { return scheduledTimePeriod; }
            set { SetProperty(ref scheduledTimePeriod, value); }
        }

        public List<string> TimePeriodList { get; set; }

        public bool HasValidationError { get; set; }

        #endregion

        #region Private Methods

        private void RaiseOkCommand(Window win)
        {
            // Clearing first means a repeated failure on the same field still raises a change,
            // because SetProperty notifies only when the value differs.
            FocusedOn = string.Empty;
            if (ValidateInput())
            {
                // Save runs before the window closes, so GlobalData already holds the new values
                // when ShowDialog returns.
                Save();
                win.DialogResult = true;
                win.Close();
                // Cleared only once the input is valid, so a retry after a failed check still
                // requires the reference code.
                GlobalData.IsCheckReferenceId = false;
            }
        }

        /// <summary>
        /// The reference code is demanded only when the configuration requires it and
        /// GlobalData.IsCheckReferenceId is set, and a whitespace-only code counts as missing. The
        /// schedule must lie between now and four days ahead, the same span
        /// UpdateScheduledDateTimeValues offers in the date picker. For example, on Monday at
        /// 10:00, Friday 09:59 passes and Friday 10:01 fails.
        /// </summary>
        private bool ValidateInput()
        {
            // Validate Reference Id
            if(ConfigSettings.RequireReferenceCode && GlobalData.IsCheckReferenceId && string.IsNullOrWhiteSpace(optionsModel.ReferenceId))
            {
                Messages.ShowWarningMessage("Please enter Reference code", false);
                FocusedOn = "ReferenceId";
                return false;
            }

            // Validate Scheuled Date
            if (EnableDelaySend)
            {

                DateTime dateTime = GetScheduledDateTime();

                // A time equal to the current moment passes; only strictly earlier times fail.
                if (DateTime.Compare(DateTime.Now, dateTime) > 0)
                {
                    Messages.ShowWarningMessage("Scheduled Date and Time can not be earlier than current Date and Time", false);
                    FocusedOn = "ScheduledDate";
                    return false;
                }

                if (DateTime.Compare(DateTime.Now.AddDays(4), dateTime) < 0)
                {
                    Messages.ShowWarningMessage("Scheduled Date and Time can not be greater than four days from current Date and Time", false);
                    FocusedOn = "ScheduledDate";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Save Options
        /// </summary>
        public void Save()
        {
            try
            {
                // The reference code is copied every time, but the schedule only when delay send
                // is on. After a save with delay send off, the previously stored ScheduledDateTime
                // stays in GlobalData while DelaySendEnabled records false.
                GlobalData.OptionsModel.ReferenceId = OptionsModel.ReferenceId;
                GlobalData.OptionsModel.DelaySendEnabled = EnableDelaySend;
                if (EnableDelaySend)
                {
                    GlobalData.OptionsModel.ScheduledDateTime = GetScheduledDateTime();
                }
                log.InfoFormat("ReferenceId: {0}", OptionsModel.ReferenceId);
            }
            finally
            {
                // This runs on every exit, including when a copy above throws; the exception
                // itself still propagates to the caller.
                log.DebugFormat("<<< {0}", "OptionsOK");
            }
        }

        private void RaiseCancelCommand(Window win)
        {
            // Cancel also clears IsCheckReferenceId, just as a successful OK does, so the
            // reference-code demand ends whichever way the dialog is left.
            GlobalData.IsCheckReferenceId = false;
            win.DialogResult = false;
            win.Close();
        }

        private void UpdateScheduledDateTimeValues(DateTime dateTime)
        {
            // The start is midnight today so the whole current day can be picked, while the end
            // keeps the current time of day four days ahead.
            SelectableDateStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            SelectableDateEnd = DateTime.Now.AddDays(4);
            ScheduledDate = dateTime;
            // "hh" gives the 12-hour clock, 01 to 12, and pairs with "tt" below; for example,
            // 00:30 becomes hour 12 and "AM". The "tt" text is taken from the invariant culture,
            // so it is always "AM" or "PM" as in TimePeriodList.
            ScheduledHour = Convert.ToInt32(dateTime.ToString("hh"));
            // Minutes carry over unchanged, while the hour and the AM/PM text are split out around
            // this line.
            ScheduledMinute = dateTime.Minute;
            ScheduledTimePeriod = dateTime.ToString("tt", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts the 12-hour fields back to 24-hour time on the date part of ScheduledDate: 12
        /// AM gives hour 0, 12 PM gives 12, 3 AM gives 3 and 3 PM gives 15. Seconds are zero, and
        /// the result is marked as local time.
        /// </summary>
        private DateTime GetScheduledDateTime()
        {
            int hour = 0;
            if (scheduledHour.Value == 12)
            {
                hour = (scheduledTimePeriod == "AM") ? 0 : 12;
            }
            else
            {
                hour = (scheduledTimePeriod == "AM") ? scheduledHour.Value : (scheduledHour.Value + 12);
            }
            return new DateTime(ScheduledDate.Year, ScheduledDate.Month, ScheduledDate.Day, hour, scheduledMinute.Value, 0, DateTimeKind.Local);
        }

        #endregion

        #region Events Implementation

        #region PasswordTextBox Control Events

        #region "On Load" Window Command

        /// <summary>
        /// 'On Load' Window Command
        /// On Load event of the Window. calls OnLoaded method
        /// </summary>
        public DelegateCommand<Telerik.Windows.Controls.RadPasswordBox> OnLoadWindowCommand
        {
            get
            {
                if (onLoadWindowCommand == null)
                {
                    onLoadWindowCommand = new DelegateCommand<Telerik.Windows.Controls.RadPasswordBox>(OnLoaded);
                }
                return onLoadWindowCommand;
            }
        }

        /// <summary>
        /// On Load event handler for Window
        /// </summary>
        /// <param name="PasswordControl"></param>
        private void OnLoaded(Telerik.Windows.Controls.RadPasswordBox PasswordControl)
        {
            // The command only triggers Load, which refreshes the reference code shown when the
            // view finishes loading.
            Load();
        }
        private DelegateCommand<Telerik.Windows.Controls.RadPasswordBox> onLoadWindowCommand;

        #endregion

        #endregion

        /// <summary>
        /// Load Options
        /// </summary>
        public void Load()
        {

            // The reference code is written into the existing OptionsModel rather than through the
            // OptionsModel setter. That is why the notification below is raised by hand, so
            // bindings on OptionsModel read the new value.
            OptionsModel.ReferenceId = GlobalData.OptionsModel.ReferenceId;
            OnPropertyChanged("OptionsModel");
        }
        #endregion        
    }
}
