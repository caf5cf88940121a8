/*
 * Drives a yes/no child window about a fax number. The model arrives once through
 * FaxValidationEvent. The constructor subscribes, and GetFaxNumber stores the published object in
 * the bindable ValidateFaxNumber property and then drops the subscription. Yes sets AddOneToNumber
 * on that stored model, if there is one, and closes with DialogResult.Yes. No closes with
 * DialogResult.No and leaves the model untouched.
 */
using P2FChildWindow;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System.Windows;

namespace Print2Fax.ViewModels
{
    public class ValidateFaxNumberViewModel : BindableBase
    {
        #region Private Variables

        private Prism.Events.SubscriptionToken subscriptionToken;

        private readonly IEventAggregator _eventAggregator;

        private Print2Fax.Models.ValidateFaxNumberModel validateFaxNumber;

        #endregion Private Variables

        #region Constructor 

        public ValidateFaxNumberViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // The token is kept so that GetFaxNumber can unsubscribe this exact handler after the
            // first delivery.
            subscriptionToken = _eventAggregator.GetEvent<FaxValidationEvent>().Subscribe(GetFaxNumber);
            YesCommand = new DelegateCommand<ChildWindow>(RaiseYesCommand);
            NoCommand = new DelegateCommand<ChildWindow>(RaiseNoCommand);
        }

        /// <summary>
        /// Delegate function of Fax Event.
        /// </summary>
        /// <param name="param"></param>
        public void GetFaxNumber(object param)
        {
            // This is a direct cast: a payload of another type throws InvalidCastException, while
            // null leaves the model null. Going through the property notifies bindings.
            ValidateFaxNumber = (Print2Fax.Models.ValidateFaxNumberModel)param;
            // After the first event, later publications no longer replace the model, so each
            // instance handles one validation.
            _eventAggregator.GetEvent<FaxValidationEvent>().Unsubscribe(subscriptionToken);
        }

        #endregion Constructor 

        #region Properties

        /// <summary>
        /// Gets or Sets ValidateFaxNumber.
        /// </summary>
        public Print2Fax.Models.ValidateFaxNumberModel ValidateFaxNumber
        {
            get
            {
                return validateFaxNumber;
            }

            set
            {
                SetProperty(ref validateFaxNumber, value);
            }
        }
        #endregion Properties

        #region Commands

        public DelegateCommand<ChildWindow> YesCommand { get; set; }

        public DelegateCommand<ChildWindow> NoCommand { get; set; }

        #endregion Commands 

        #region Commands Implementation

        /// <summary>
        /// Called when the YesCommand is executed .
        /// </summary>
        /// <param name="win">Child window</param>
        private void RaiseYesCommand(ChildWindow win)
        {
            // Without a received model, Yes still closes the dialog with a Yes result.
            if (validateFaxNumber != null)
            {
                validateFaxNumber.AddOneToNumber = true;
            }

            win.UserDialogResult = DialogResult.Yes;
            win.Close();
        }

        /// <summary>
        /// Called when the NoCommand is executed .
        /// </summary>
        /// <param name="win">child window</param>
        private void RaiseNoCommand(ChildWindow win)
        {
            // No leaves AddOneToNumber as it already was.
            win.UserDialogResult = DialogResult.No;
            win.Close();
        }

        #endregion Commands Implementation 
    }
}
