using System;
using Microsoft.Win32;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Settings of the instrument's web server (the system HTTP server): whether it runs, its
    /// sign-in accounts (NTLM users), which of them is administrator, and whether guests must
    /// sign in. The server reads them from HKEY_LOCAL_MACHINE\Comm\HTTPD.
    /// </summary>
    public class WebServer : IDisposable
    {
        private const string HttpdKey = @"Comm\HTTPD";
        private const string RootVirtualDirectoryKey = @"Comm\HTTPD\VROOTS\/";

        /// <summary>
        /// The REST back end of the web pages (RESTParser). There is one system web server, so
        /// one parser serves it, whichever WebServer instance switches it.
        /// </summary>
        private static RESTParser restParser;
        private readonly IModel model;

        public WebServer(Model model)
        {
            this.model = model;
        }

        private static void SetValue(string keyName, string valueName, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyName))
            {
                key.SetValue(valueName, value);
            }
        }

        /// <summary>
        /// Starts or stops serving.
        /// </summary>
        public void EnableDisableWebServer(bool enable)
        {
            SetValue(HttpdKey, "IsEnabled", enable ? 1 : 0);
            lock (typeof(WebServer))
            {
                if (enable && restParser == null)
                {
                    restParser = new RESTParser(model);
                }
                else if (!enable && restParser != null)
                {
                    restParser.Dispose();
                    restParser = null;
                }
            }
        }

        /// <summary>
        /// Sets the password of an account; an account under the old name, if another, is removed.
        /// </summary>
        public void SetUserPassword(string user, string password, string oldUser)
        {
            if (!string.IsNullOrEmpty(oldUser) && oldUser != user)
                PRIROLOR.Platform.Utility.Win32.WebServer.NTLMDeleteUser(oldUser);
            if (!string.IsNullOrEmpty(user))
                PRIROLOR.Platform.Utility.Win32.WebServer.NTLMSetUserInfo(user, password);
        }

        /// <summary>
        /// Makes the account the administrator of the server.
        /// </summary>
        public void SetUserAsAdmin(string user)
        {
            SetValue(HttpdKey, "AdminUsers", user ?? "");
        }

        /// <summary>
        /// With protection on, pages are served to signed-in users only.
        /// </summary>
        public void EnableGuestProtection(bool enable)
        {
            SetValue(RootVirtualDirectoryKey, "a", enable ? 1 : 0);
        }

        public void Dispose()
        {
            lock (typeof(WebServer))
            {
                if (restParser != null)
                {
                    restParser.Dispose();
                    restParser = null;
                }
            }
        }
    }
}
