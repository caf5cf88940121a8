/*
 * Backs a simple alert dialog. Title and Message raise change notifications through SetProperty so
 * bound text updates. YesCommand closes whichever Window the view passes as the command parameter.
 */
namespace Print2Fax.ViewModels
{
    using Prism.Commands;
    using Prism.Mvvm;
    using System.Windows;

    public class AlertViewModel : BindableBase
    {
        private string message;
        private string title;

        public AlertViewModel()
        {
            this.YesCommand = new DelegateCommand<Window>(this.RaiseYesCommand);
        }

        #region Public Properties

        public string Title { get => this.title; set => this.SetProperty(ref this.title, value); }

        public string Message { get => this.message; set => this.SetProperty(ref this.message, value); }

        #endregion Public Properties

        #region Commands

        public DelegateCommand<Window> YesCommand { get; set; }

        /// <summary>
        /// The view must pass its own window as the command parameter, because the window is closed
        /// directly with no null check.
        /// </summary>
        private void RaiseYesCommand(Window win)
        {
            win.Close();
        }

        #endregion Commands
    }
}
