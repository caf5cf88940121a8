/*
 * Collects recipients and attachment paths in managed lists. At send time it copies them into
 * unmanaged arrays of Simple MAPI structures, calls MAPISendMail with the compose dialog, and
 * frees the arrays afterwards. The private classes mirror the native MapiMessage, MapiRecipDesc
 * and MapiFileDesc layouts field by field, so their field order and types must not change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace SendFileTo
{
    /// <summary>
    /// Simple MAPI wrapper: opens the default mail client's new-message window with the
    /// recipients and attachments added. Windows only (MAPI32.DLL).
    /// </summary>
    public class MAPI
    {
        /// <summary>
        /// Simple MAPI flags: LOGON_UI lets the client prompt for a profile, and DIALOG shows the
        /// message window instead of sending silently. MAPI_TO marks a To recipient.
        /// </summary>
        private const int MAPI_LOGON_UI = 0x00000001;
        private const int MAPI_DIALOG = 0x00000008;
        private const int MAPI_TO = 1;

        private readonly List<MapiRecipDesc> recipients = new List<MapiRecipDesc>();
        private readonly List<string> attachments = new List<string>();

        public void AddRecipientTo(string email)
        {
            // The name shows the plain address; the address field carries it in type:address form
            // with the SMTP type.
            recipients.Add(new MapiRecipDesc { recipClass = MAPI_TO, name = email, address = "SMTP:" + email });
        }

        public void AddAttachment(string path)
        {
            attachments.Add(path);
        }

        /// <summary>
        /// Shows the message to the user; returns the Simple MAPI result, 0 on success.
        /// </summary>
        public int SendMailPopup(string subject, string body)
        {
            var message = new MapiMessage { subject = subject, noteText = body };
            IntPtr recipientsPointer = Marshal(recipients, out message.recipCount);
            // A position of -1 tells MAPI not to place the attachment in the body text; name is
            // the file name without its folder.
            var files = attachments.ConvertAll(a => new MapiFileDesc { position = -1, path = a, name = Path.GetFileName(a) });
            IntPtr filesPointer = Marshal(files, out message.fileCount);
            message.recips = recipientsPointer;
            message.files = filesPointer;
            try
            {
                // No session and no parent window are passed, so MAPI logs on for this call alone.
                return MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
            }
            finally
            {
                // The finally block frees the memory even when the call throws, for example
                // DllNotFoundException where MAPI32.DLL is absent.
                Free<MapiRecipDesc>(recipientsPointer, message.recipCount);
                Free<MapiFileDesc>(filesPointer, message.fileCount);
            }
        }

        /// <summary>
        /// Lays the items out back to back in one HGlobal block, with item i at pointer + i*size;
        /// three items take 3*size bytes. An empty list allocates nothing and returns IntPtr.Zero
        /// with a count of 0.
        /// </summary>
        private static IntPtr Marshal<T>(List<T> items, out int count)
        {
            count = items.Count;
            if (count == 0)
            {
                return IntPtr.Zero;
            }
            int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
            IntPtr pointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(count * size);
            for (int i = 0; i < count; i++)
            {
                System.Runtime.InteropServices.Marshal.StructureToPtr(items[i], pointer + i * size, false);
            }
            return pointer;
        }

        /// <summary>
        /// DestroyStructure releases the ANSI strings that StructureToPtr allocated for each
        /// element before the block itself is freed. A zero pointer means nothing was allocated.
        /// </summary>
        private static void Free<T>(IntPtr pointer, int count)
        {
            if (pointer == IntPtr.Zero)
            {
                return;
            }
            int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
            for (int i = 0; i < count; i++)
            {
                System.Runtime.InteropServices.Marshal.DestroyStructure(pointer + i * size, typeof(T));
            }
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pointer);
        }

        [DllImport("MAPI32.DLL")]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        /// <summary>
        /// Declared as a class, so passing it by value marshals a pointer to this layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public string path;
            public string name;
            public IntPtr type;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiRecipDesc
        {
            public int reserved;
            public int recipClass;
            public string name;
            public string address;
            public int eIDSize;
            public IntPtr entryID;
        }
    }
}
