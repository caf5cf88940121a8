/*
 * Backs a yes/no confirmation child window. Message and the optional check box's text, visibility
 * flag and checked state are bindable, and each setter raises change notification through
 * SetProperty. The Yes and No commands receive the ChildWindow itself as their parameter. Each
 * sets the window's UserDialogResult, records the answer in IsYes and closes the window, so a
 * caller can read IsYes and IsChecked once the dialog has closed.
 */
using P2FChildWindow;
using Prism.Commands;
using Prism.Mvvm;
using System.Windows;

namespace Print2Fax.ViewModels
{
    public class ConfirmationPopupViewModel : BindableBase
    {
        #region Private variables

        private string message;

        private string checkBoxMessage;

        private bool isChecked;

        private bool collapseCheckBox;

        #endregion Private variables

        #region Constructor 

        public ConfirmationPopupViewModel()
        {
            // The view must pass the hosting ChildWindow as the command parameter, because both
            // handlers use it without a null check.
            YesCommand = new DelegateCommand<ChildWindow>(RaiseYesCommand);
            NoCommand = new DelegateCommand<ChildWindow>(RaiseNoCommand);
            // IsYes starts false, so closing the window any way other than Yes leaves it false.
            IsYes = false;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets or Sets Message
        /// </summary>
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                SetProperty(ref message, value);
            }
        }

        /// <summary>
        /// Gets or Sets the Check Box Message .
        /// </summary>
        public string CheckBoxMessage
        {
            get
            {
                return checkBoxMessage;
            }
            set
            {
                SetProperty(ref checkBoxMessage, value);
            }
        }

        /// <summary>
        /// Gets or Sets the Collpasing CheckBox.
        /// </summary>
        public bool CollapseCheckBox
        {
            get
            {
                return collapseCheckBox;
            }
            set
            {
                SetProperty(ref collapseCheckBox, value);
            }
        }

        /// <summary>
        /// Gets or Sets the Is Check.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                SetProperty(ref isChecked, value);
            }
        }

        /// <summary>
        /// IsYes raises no change notification and can only be set here. Callers read it after the
        /// window closes rather than binding to it.
        /// </summary>
        public bool IsYes
        {
            get; 
            private set;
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
            // The result is stored before Close, so it is already in place by the time the window
            // closes.
            win.UserDialogResult = DialogResult.Yes;
            IsYes = true;
            win.Close();
        }

        /// <summary>
        /// Called when the NoCommand is executed .
        /// </summary>
        /// <param name="win">child window</param>
        private void RaiseNoCommand(ChildWindow win)
        {
            win.UserDialogResult = DialogResult.No;
            // This resets IsYes explicitly, so an earlier Yes on the same instance does not carry
            // over.
            IsYes = false;
            win.Close();
        }

        #endregion Commands Implementation 
    }
}
