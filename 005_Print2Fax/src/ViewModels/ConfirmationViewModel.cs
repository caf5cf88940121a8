/*
 * Backs a confirmation child window. Its OK and Cancel commands receive the window itself as the
 * command parameter, record the matching DialogResult on it, and then close it so the caller can
 * read the user's choice.
 */
namespace Print2Fax.ViewModels
{
    using System.Windows;
    using P2FChildWindow;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Mvvm;
    using Print2Fax.Service;

    /// <summary>
    /// Class of Confirmation ViewModel
    /// </summary>
    public class ConfirmationViewModel : BindableBase
    {
        private readonly IEventAggregator _eventAggregator;

        public ConfirmationViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // Both commands need the view to pass its own ChildWindow as the CommandParameter; a
            // null parameter throws when the handler sets the result.
            this.OkCommand = new DelegateCommand<ChildWindow>(this.RaiseOkCommand);
            this.CancelCommand = new DelegateCommand<ChildWindow>(this.RaiseCancelCommand);
        }

        #region Properties

        public DelegateCommand<ChildWindow> OkCommand { get; set; }
        public DelegateCommand<ChildWindow> CancelCommand { get; set; }

        #endregion

        #region Methods

        private void RaiseOkCommand(ChildWindow win)
        {
            // The result is set before Close so that it is already in place when the window
            // closes.
            win.UserDialogResult = DialogResult.OK;
            win.Close();
        }

        private void RaiseCancelCommand(ChildWindow win)
        {
            win.UserDialogResult = DialogResult.Cancel;
            win.Close();
        }

        #endregion
    }
}
