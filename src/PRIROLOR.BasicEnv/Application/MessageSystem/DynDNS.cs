/*
 * Sends the user's dynamic DNS update as one HTTP request and reports the outcome through
 * model.MessageNotify. The request goes to the server in the "DynDNSServer" app setting, using the
 * host name and account from the current user's preferences. Execute returns true when the update
 * succeeded or there was nothing to send, and false only when the server refused or the request
 * failed.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;

namespace PRIROLOR.BasicEnv.Application.MessageSystem
{
    /// <summary>
    /// Tells the dynamic DNS service of the user's preferences the instrument's current address
    /// (an HTTP request /nic/update?hostname=... with the account as basic authentication). The
    /// service is the server named by AppSettings "DynDNSServer".
    /// </summary>
    public class DynDNS : MessageBase
    {
        private bool disposed;

        public DynDNS(IModel model)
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
            // A disposed run, a missing or inactive account and a missing server setting all
            // return true, which counts as done, not as failed.
            if (disposed)
                return true;
            IPersistentDataUser user = model.CurrentUser;
            if (user == null || !user.Preferences.DynDNSAccountActive)
                return true;

            string server = ConfigurationManager.AppSettings["DynDNSServer"];
            if (string.IsNullOrEmpty(server))
            {
                model.MessageNotify(MessageType.DYNDNSFailed, "DynDNSServer is not set", "");
                return true;
            }

            try
            {
                // EscapeDataString keeps the host name a single query value, so "my host" becomes
                // "my%20host".
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + server + "/nic/update?hostname=" + Uri.EscapeDataString(user.Preferences.DynDNSHostName));
                request.Credentials = new NetworkCredential(user.Preferences.DynDNSUserName, user.Preferences.DynDNSPassword);
                string answer;
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    answer = reader.ReadToEnd().Trim();
                }
                // StartsWith accepts answers that carry further text after the status word.
                if (answer.StartsWith("good") || answer.StartsWith("nochg"))
                {
                    model.MessageNotify(MessageType.DYNDNS, answer, "");
                    return true;
                }
                model.MessageNotify(MessageType.DYNDNSFailed, answer, "");
            }
            catch (Exception e)
            {
                // GetResponse also throws for an HTTP error status, so that case is reported here
                // with the exception's message.
                model.MessageNotify(MessageType.DYNDNSFailed, e.Message, "");
            }
            return false;
        }
    }
}
