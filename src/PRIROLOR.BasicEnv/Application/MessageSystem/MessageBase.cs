using System;

namespace PRIROLOR.BasicEnv.Application.MessageSystem
{
    /// <summary>
    /// A message that the MessageHandler sends in its own thread (e-mail, SMS, address update).
    /// A message that fails is tried again while Retry is above zero.
    /// </summary>
    public abstract class MessageBase
    {
        protected readonly Model model;
        private int retry;

        protected MessageBase(IModel model)
        {
            this.model = (Model)model;
        }

        /// <summary>
        /// Number of further attempts after a failed one.
        /// </summary>
        public int Retry
        {
            get { return retry; }
            set { retry = value; }
        }

        /// <summary>
        /// Sends the message; returns false when it failed.
        /// </summary>
        public abstract bool Execute();
    }
}
