using System.Data;
using Prism.Events;

namespace Print2Fax
{
    /// <summary>
    /// Hands the LoginService to the login window's view model.
    /// </summary>
    public class LoginServiceEvent : PubSubEvent<object>
    {
    }

    /// <summary>
    /// The contacts an import produced.
    /// </summary>
    public class ImportContactsEvent : PubSubEvent<DataTable>
    {
    }

    /// <summary>
    /// The messages to send, handed to the sending window.
    /// </summary>
    public class SendingFaxEvent : PubSubEvent<object>
    {
    }

    /// <summary>
    /// A recipient's send status changed.
    /// </summary>
    public class SendingFaxBookEvent : PubSubEvent<object>
    {
    }

    /// <summary>
    /// The sending window's busy state.
    /// </summary>
    public class SendingNotificationFaxEvent : PubSubEvent<object>
    {
    }

    /// <summary>
    /// The fax number the validation window asks about.
    /// </summary>
    public class FaxValidationEvent : PubSubEvent<object>
    {
    }
}
