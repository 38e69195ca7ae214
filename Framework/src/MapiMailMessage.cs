/*
 * Collects a subject, body, recipients and file paths, then ShowDialog marshals them into the
 * Simple MAPI structures on a background STA thread and calls MAPISendMail with the logon-UI and
 * dialog flags. AllocArray copies recipients and files into unmanaged arrays and records every
 * block and every marshalled structure, so the finally block frees them whether the call returns
 * or throws. The result lands in LastError and reaches SendCompletedEvent as a success flag,
 * raised on the mail thread, not the caller's.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Framework
{
    /// <summary>
    /// A mail handed to the default mail program through Simple MAPI (MAPISendMail), which shows it
    /// for the user to send. ShowDialog returns at once; the mail window runs on its own thread and
    /// SendCompletedEvent tells when it is done, with LastError holding the MAPI result.
    /// </summary>
    public class MapiMailMessage
    {
        private const string LOGTAG = "MapiMailMessage: ";

        /// <summary>
        /// The failure code is also what LastError gets when the call throws.
        /// </summary>
        private const int SUCCESS_SUCCESS = 0;
        private const int MAPI_E_FAILURE = 2;
        /// <summary>
        /// OR-ed together: logon UI lets MAPI prompt for a profile, and dialog shows the message
        /// for the user to edit and send instead of sending it directly.
        /// </summary>
        private const int MAPI_LOGON_UI = 0x00000001;
        private const int MAPI_DIALOG = 0x00000008;

        public enum RecipientType
        {
            /// <summary>
            /// These values are cast straight into recipClass, so they must stay equal to the MAPI
            /// recipient classes.
            /// </summary>
            To = 1,
            CC = 2,
            BCC = 3
        }

        /// <summary>
        /// success is true only when LastError is 0.
        /// </summary>
        public delegate void MailSendCompleted(object from, bool success);

        /// <summary>
        /// Raised on the background mail thread, so a handler that touches UI must marshal back to
        /// its own thread.
        /// </summary>
        public event MailSendCompleted SendCompletedEvent;

        public class Recipient
        {
            public Recipient(string address, RecipientType type)
            {
                Address = address;
                Type = type;
            }

            public string Address { get; private set; }

            public RecipientType Type { get; private set; }
        }

        public class RecipientCollection : List<Recipient>
        {
            public void Add(string address, RecipientType type)
            {
                Add(new Recipient(address, type));
            }
        }

        private string subject;
        private string body;
        /// <summary>
        /// Exposed directly through Recipients and Files; whatever they hold when SendMail runs is
        /// what gets sent.
        /// </summary>
        private RecipientCollection recipients = new RecipientCollection();
        private List<string> files = new List<string>();

        public MapiMailMessage(string subject, string body)
        {
            this.subject = subject;
            this.body = body;
        }

        public RecipientCollection Recipients
        {
            get { return recipients; }
        }

        public List<string> Files
        {
            get { return files; }
        }

        /// <summary>
        /// The MAPI return code of the last send; 0 is success.
        /// </summary>
        public int LastError { get; private set; }

        public void ShowDialog()
        {
            // Simple MAPI wants a single-threaded apartment.
            Thread thread = new Thread(new ThreadStart(SendMail));
            // Background, so an open mail dialog does not keep the process alive at exit.
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private void SendMail()
        {
            // Each array block, and each structure in it whose strings the marshaller allocated.
            List<IntPtr> blocks = new List<IntPtr>();
            List<KeyValuePair<IntPtr, Type>> structures = new List<KeyValuePair<IntPtr, Type>>();
            try
            {
                MapiMessage message = new MapiMessage();
                message.subject = subject;
                message.noteText = body;

                // Count and pointer must agree; AllocArray returns IntPtr.Zero for an empty list,
                // matching a count of 0.
                message.recipCount = recipients.Count;
                // Each address serves as the display name and again, prefixed with SMTP:, as the
                // address MAPI resolves.
                message.recips = AllocArray(recipients.ConvertAll(r => new MapiRecipDesc
                {
                    recipClass = (int)r.Type,
                    name = r.Address,
                    address = "SMTP:" + r.Address
                }), blocks, structures);

                message.fileCount = files.Count;
                // A position of -1 keeps the attachment out of the body text; name is the file
                // name without its folder.
                message.files = AllocArray(files.ConvertAll(f => new MapiFileDesc
                {
                    position = -1,
                    path = f,
                    name = System.IO.Path.GetFileName(f)
                }), blocks, structures);

                // No session and no parent window: MAPI logs on by itself and the dialog has no
                // owner.
                LastError = MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
            }
            catch (OutOfMemoryException)
            {
                // Rethrown unlogged; on a thread of its own this ends the process, and
                // SendCompletedEvent is never raised.
                throw;
            }
            catch (Exception ex)
            {
                // No MAPI at all (no mail program installed) ends here.
                Logger.Debug(LOGTAG + "MAPISendMail failed", ex);
                // Handlers then see this as a failed send.
                LastError = MAPI_E_FAILURE;
            }
            finally
            {
                // The strings inside the structures are freed first, then the blocks that hold
                // them; the other order would read freed memory.
                foreach (KeyValuePair<IntPtr, Type> structure in structures)
                {
                    Marshal.DestroyStructure(structure.Key, structure.Value);
                }
                foreach (IntPtr block in blocks)
                {
                    Marshal.FreeHGlobal(block);
                }
            }

            Logger.UpdateLogFile(LOGTAG + "MAPISendMail returned " + LastError);
            // Copied to a local so a handler removed on another thread between the check and the
            // call cannot leave a null to invoke.
            MailSendCompleted handler = SendCompletedEvent;
            if (handler != null)
            {
                handler(this, LastError == SUCCESS_SUCCESS);
            }
        }

        /// <summary>
        /// Lays the structures out one after the other in unmanaged memory, as MAPI reads them.
        /// </summary>
        private static IntPtr AllocArray<T>(List<T> items, List<IntPtr> blocks, List<KeyValuePair<IntPtr, Type>> structures)
        {
            // An empty list allocates nothing and yields a null pointer.
            if (items.Count == 0)
            {
                return IntPtr.Zero;
            }
            // For example, if the size were 24, three items would take one 72-byte block at
            // offsets 0, 24 and 48.
            int size = Marshal.SizeOf(typeof(T));
            IntPtr block = Marshal.AllocHGlobal(size * items.Count);
            blocks.Add(block);
            for (int i = 0; i < items.Count; i++)
            {
                // Working in Int64 keeps the address arithmetic right in a 64-bit process.
                IntPtr item = new IntPtr(block.ToInt64() + (i * size));
                // false because the memory is fresh, with no earlier structure to free.
                Marshal.StructureToPtr(items[i], item, false);
                // Recorded right after each item is marshalled, so a failure on a later item still
                // frees the earlier ones.
                structures.Add(new KeyValuePair<IntPtr, Type>(item, typeof(T)));
            }
            return block;
        }

        /// <summary>
        /// Strings are marshalled as ANSI, so characters outside the system code page may not
        /// survive.
        /// </summary>
        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        /// <summary>
        /// A class, so passing it by value marshals a pointer to it, as MAPISendMail expects; the
        /// field order must match the native layout.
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

        /// <summary>
        /// Structs, so AllocArray can copy them back to back into one block; fields left unset stay
        /// zero or null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiRecipDesc
        {
            public int reserved;
            public int recipClass;
            public string name;
            public string address;
            public int eIDSize;
            public IntPtr entryID;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public string path;
            public string name;
            public IntPtr type;
        }
    }
}
