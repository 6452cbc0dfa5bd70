/*
 * Sends one e-mail with SmtpClient and reports the result through the model, returning false on
 * any failure so MessageHandler can try again.
 */
using System;
using System.Net;
using System.Net.Mail;

namespace PRIROLOR.BasicEnv.Application.MessageSystem
{
    /// <summary>
    /// An e-mail sent through the SMTP server of the user's preferences.
    /// </summary>
    public class EMailMessage : MessageBase
    {
        public bool SSLTLS;
        public string From;
        public string To;
        public string Host;
        public int Port;
        public string UserName;
        public string Password;
        public string Subject;
        public string Text;

        public EMailMessage(IModel model)
            : base(model)
        {
        }

        public override bool Execute()
        {
            try
            {
                using (SmtpClient client = new SmtpClient(Host, Port))
                {
                    client.EnableSsl = SSLTLS;
                    // Credentials are set only when a user name is given; otherwise the client
                    // sends without them.
                    if (!string.IsNullOrEmpty(UserName))
                        client.Credentials = new NetworkCredential(UserName, Password);
                    client.Send(From, To, Subject, Text);
                }
            }
            catch (Exception e)
            {
                // Any exception, from connecting or from sending, becomes an EmailFailed notice
                // carrying the exception text.
                model.MessageNotify(MessageType.EmailFailed, e.Message, "");
                return false;
            }
            model.MessageNotify(MessageType.Email, "", "");
            return true;
        }
    }
}
