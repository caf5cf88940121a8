/*
 * Event data and delegate for a finished contact edit, carrying the confirmation or email-check
 * outcome, the entered details and the window result.
 */
using System;

namespace P2FModels
{
    public class ContactChangedEventArgs : EventArgs
    {
        public UserConfirmation UserConfirmation { get; set; }
        public ContactDetails EntryData { get; set; }
        public WindowResult Result { get; set; }
    }

    public delegate void ContactChangedEventHandler(object sender, ContactChangedEventArgs e);

    public enum UserConfirmation
    {
        Cancel = 0,
        Confirm = 1,
        None = 2,
        /// <summary>
        /// Implicitly numbered on from None, so NoEmailAddress is 3 and EmailNotMatch is 7.
        /// </summary>
        NoEmailAddress,
        InvalidEmailAddress,
        NoConfirmationEmail,
        InvalidConfirmationEmail,
        EmailNotMatch
    }
}
