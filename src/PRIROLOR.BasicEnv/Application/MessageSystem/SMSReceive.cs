using System;

namespace PRIROLOR.BasicEnv.Application.MessageSystem
{
    /// <summary>
    /// Reads the unread text messages from the modem and hands each to the model (text and the
    /// sender's number), then deletes them from the modem.
    /// </summary>
    public class SMSReceive : MessageBase
    {
        private bool disposed;

        public SMSReceive(IModel model)
            : base(model)
        {
        }

        /// <summary>
        /// After Dispose a queued run does nothing.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
        }

        public override bool Execute()
        {
            if (disposed)
                return true;
            using (SMSModem modem = SMSModem.Open(model))
            {
                // Without a lent port (modem used for dial-up) nothing can be read.
                if (modem == null)
                    return true;

                // Each message is a header line +CMGL: index,"REC UNREAD","sender",... followed
                // by its text line.
                string[] lines = modem.Command("AT+CMGL=\"REC UNREAD\"\r").Split(new string[] { "\r\n" }, StringSplitOptions.None);
                for (int i = 0; i < lines.Length - 1; i++)
                {
                    if (!lines[i].StartsWith("+CMGL:"))
                        continue;
                    string[] fields = lines[i].Substring(6).Split(',');
                    string index = fields[0].Trim();
                    string sender = fields.Length > 2 ? fields[2].Trim('"', ' ') : "";
                    model.MessageNotify(MessageType.SMSReceived, lines[i + 1].Trim(), sender);
                    modem.Command("AT+CMGD=" + index + "\r");
                }
            }
            return true;
        }
    }
}
