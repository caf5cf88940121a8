/*
 * Holds a mailbox name and whether it is the default; the parameterless constructor leaves both
 * unset.
 */
namespace DorroVo
{
    public class Mailbox
    {
        public string MailboxName { get; set; }
        public bool IsDefaultMailbox { get; set; }

        public Mailbox() { }

        public Mailbox(string mailboxName, bool isDefaultMailbox)
        {
            MailboxName = mailboxName;
            IsDefaultMailbox = isDefaultMailbox;
        }
    }
}
