/*
 * Sends one text message through the modem with the AT+CMGS command and reports success or failure
 * through the model, returning false on failure so MessageHandler can retry.
 */
using System;

namespace PRIROLOR.BasicEnv.Application.MessageSystem
{
    /// <summary>
    /// A text message sent through the modem.
    /// </summary>
    public class SMSMessage : MessageBase
    {
        public string PhoneNumber;
        public string Text;

        public SMSMessage(IModel model)
            : base(model)
        {
        }

        public override bool Execute()
        {
            try
            {
                using (SMSModem modem = SMSModem.Open(model))
                {
                    // A modem that cannot be opened is turned into an exception so it takes the
                    // same failure path.
                    if (modem == null)
                        throw new InvalidOperationException("The modem is in use");
                    modem.Command("AT+CMGS=\"" + PhoneNumber + "\"\r");
                    // The message text follows, ended by the Ctrl-Z character that the AT command
                    // set uses to send it.
                    modem.Command(Text + "\u001a");
                }
            }
            catch (Exception e)
            {
                model.MessageNotify(MessageType.SMSFailed, e.Message, PhoneNumber);
                return false;
            }
            model.MessageNotify(MessageType.SMS, PhoneNumber, "");
            return true;
        }
    }
}
