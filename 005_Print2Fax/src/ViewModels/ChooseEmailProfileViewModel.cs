/*
 * Lets the user pick one profile name from the list that P2FDataAccessService.GetProfileList
 * returns, which is loaded once in the constructor and exposed through Profiles. OK stores the
 * chosen name in ConfigSettings.MAPIProfile and closes the window passed as the command parameter.
 * Cancel closes that window without storing anything. Both commands take the Window from the view,
 * so the view has to pass its own window as the parameter.
 */
using log4net;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Print2Fax.Models;
using P2FDataAccess;
using P2FModels;
using System.Windows;

namespace Print2Fax.ViewModels
{
    public class ChooseEmailProfileViewModel : BindableBase
    {

        #region Data Members
        
        private readonly IEventAggregator _eventAggregator;

        private string profileSelected;
        private string[] profiles;

        #endregion

        #region Constructor
        public ChooseEmailProfileViewModel(IEventAggregator eventAggregator)
        {
          
            _eventAggregator = eventAggregator;

            OkCommand = new DelegateCommand<Window>(RaiseOkCommand);
            CancelCommand = new DelegateCommand<Window>(RaiseCancelCommand);

            // The list is fetched once per view-model, so profiles added elsewhere after
            // construction appear only in a new instance.
            Profiles = P2FDataAccessService.GetProfileList();
        }
        #endregion

        #region ICommand Implementations
            public DelegateCommand<Window> OkCommand { get; set; }
            public DelegateCommand<Window> CancelCommand { get; set; }
        #endregion

        #region Properties

        public string[] Profiles
        {
            get { return profiles; }
            set { SetProperty(ref profiles, value); }
        }

        public string ProfileSelected
        {
            get { return profileSelected; }
            set { SetProperty(ref profileSelected, value); }
        }
         #endregion

        #region Private Methods
        private void RaiseOkCommand(Window win)
        {
            // A null, empty or whitespace-only selection keeps the dialog open after the message,
            // so this method never writes a blank name into ConfigSettings.MAPIProfile.
            if (string.IsNullOrWhiteSpace(ProfileSelected))
            {
                Messages.ShowInformationMessage("Please select any Profile",false);
                return;
            }

            ConfigSettings.MAPIProfile = ProfileSelected;
            // OK reports DialogResult true to the caller.
            win.DialogResult = true;
            win.Close();

        }

        private void RaiseCancelCommand(Window win)
        {
            // Cancel reports DialogResult false without storing a profile, so callers can tell
            // cancel from OK by the dialog result.
            win.DialogResult = false;
            win.Close();
        }
        #endregion
    }
}
