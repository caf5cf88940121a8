namespace Print2Fax.ViewModels
{
    using System.Diagnostics;
    using Microsoft.Office.Interop.Outlook;
    using Prism.Mvvm;

    /// <summary>
    /// The add-address-book window: the Outlook session it opened and the profiles it read.
    /// </summary>
    public class AddAddressBookViewModel : BindableBase
    {
        /// <summary>
        /// The Outlook application started for this window, released when it closes.
        /// </summary>
        public Application app;

        /// <summary>
        /// The Outlook processes that ran before this window started Outlook.
        /// </summary>
        public Process[] outlookProcesses = new Process[0];

        public object OutlookProfile { get; set; }
    }
}
