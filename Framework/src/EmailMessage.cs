using System;
using System.IO;

namespace Framework
{
    /// <summary>
    /// A single process-wide instance that shows one prefilled mail window at a time. Create is
    /// refused until the previous window reports completion.
    /// </summary>
    public class EmailMessage
    {
        private enum EmailState
        {
            Idle,
            Created,
            Shown
        } 

        private object lockObject = new object();
        private EmailMessage() 
        { 
        }

        private static EmailMessage instance = new EmailMessage();
        public static EmailMessage GetInstance()
        {
            return EmailMessage.instance;
        }

        public event EventHandler Completed;

        private EmailMessage.EmailState state;
        private MapiMailMessage email;

        /// <summary>
        /// Gets a flag indicating whether this instance is in use
        /// </summary>
        public bool IsOpen
        {
            get
            {
                lock(lockObject)
                {
                    // Created and Shown both count as open. Only the send-completed callback
                    // returns the state to Idle.
                    return !(state == EmailMessage.EmailState.Idle);
                }
            }
        }

        private int lastError;
        /// <summary>
        /// Gets the last error processing the request
        /// </summary>
        public int LastError
        {
            get
            {
                return lastError;
            }
            set
            {
                lastError = value;
            }
        }

        /// <summary>
        /// Email "To" address.
        /// Email will create a pop-up that display the email, user need to manually click "Send"
        /// to send the email.
        /// Note that each instance of EmailMessage handles a single email transaction.
        /// </summary>
        /// <param name="address">The mail address the email is being send to</param>
        /// <param name="subject">The email subject</param>
        /// <param name="body">The text message of the email</param>
        public void Create(string address, string subject, string body, string fileToAttach)
        {
            // The lock is re-entrant, so reading IsOpen inside it does not block.
            lock(lockObject)
            {
                if (IsOpen)
                {
                    throw new AddinException("Failed to create an instance of EmailMessage. A previous email is still in progress.");
                }

                email = new MapiMailMessage(subject, body);
                if (null != email)
                {
                    if (!String.IsNullOrEmpty(address))
                    {
                        email.Recipients.Add(address, MapiMailMessage.RecipientType.To);
                    }
                    // File.Exists returns false for a null or empty path, and then no attachment
                    // is added.
                    if (File.Exists(fileToAttach))
                    {
                        email.Files.Add(fileToAttach);
                    }
                    email.SendCompletedEvent += new MapiMailMessage.MailSendCompleted(email_SendCompletedEvent);
                    state = EmailMessage.EmailState.Created;

                    // This runs while the lock is held, so a completion callback from another
                    // thread waits until Create returns.
                    email.ShowDialog();
                    state = EmailMessage.EmailState.Shown;
                }
                else
                {
                    throw new AddinException("Failed to create an instance of EmailMessage");
                }
            }
        }

        private void email_SendCompletedEvent(object from, bool success)
        {
            lock(lockObject)
            {
                MapiMailMessage sender = from as MapiMailMessage;
                LastError = sender.LastError;
                if (null != sender)
                {
                    sender.SendCompletedEvent -= new MapiMailMessage.MailSendCompleted(email_SendCompletedEvent);
                    sender = null;
                }

                state = EmailMessage.EmailState.Idle;
                // Completed is raised inside the lock after the state is back to Idle, so a
                // handler on the same thread may call Create again.
                NotifyCompleted();
            }
        }

        private void NotifyCompleted()
        {
            if (null != Completed)
            {
                Completed(this, EventArgs.Empty);
            }
        }
    }
}
