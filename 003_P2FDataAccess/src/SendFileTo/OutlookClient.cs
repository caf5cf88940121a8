/*
 * A static flag is set when Outlook raises its send event for an item.
 */
using System;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace SendFileTo
{
    internal class OutlookClient
    {
        static Boolean MailSentStatus;

        void outlookApp_ItemSend(object Item, ref bool Cancel)
        {
            MailSentStatus = true;
        }
    }
}
