/*
 * Holds the connection details shared by remoting proxies: the channel name, the remote object
 * name, the formatter and the process-wide remoting administrator. The constructor validates both
 * names, then takes the administrator from RemotingAdmin.TheAdmin. Derived proxies use the
 * protected fields directly.
 */
using System;
using PRIROLOR.Platform.Utility.Win32;

namespace PRIROLOR.Platform.Communication
{
	/// <summary>
	/// Abstract, so proxies exist only as derived classes, which reach these fields as protected
	/// members.
	/// </summary>
	public abstract class CERemotingProxyBase
	{
		

        /// <summary>
        /// Checks run in order: channel null, channel empty, object null, object empty. Each logs a
        /// timestamped message, then throws ArgumentNullException for null or ArgumentException for
        /// empty. The first failure stops construction before any field is set.
        /// </summary>
        public CERemotingProxyBase(string channelName, string objectName) {
            if ( channelName == null )
			{
				Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") + "CERemotingProxyBase constructor - Channel name must not be null\r\n");
				throw new System.ArgumentNullException("channelName", "CERemotingProxyBase constructor - Channel name must not be null");
			}
			if ( channelName.Length == 0 )
			{
				Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") + "CERemotingProxyBase constructor - Channel name must not be empty\r\n");
				throw new System.ArgumentException("CERemotingProxyBase constructor - Channel name must not be empty", "channelName");
			}
			if ( objectName == null )
			{
				Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") + "CERemotingProxyBase constructor - Object name must not be null\r\n");
				throw new System.ArgumentNullException("objectName", "CERemotingProxyBase constructor - Object name must not be null");
			}
			if ( objectName.Length == 0 )
			{
				Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") + "CERemotingProxyBase constructor - Object name must not be empty\r\n");
				throw new System.ArgumentException("CERemotingProxyBase constructor - Object name must not be empty", "objectName");
			}
            
			// Every proxy shares the single administrator instance exposed by
			// RemotingAdmin.TheAdmin.
			remotingAdmin = RemotingAdmin.TheAdmin;
            this.channelName = channelName;
            this.objectName = objectName;
            // Starts out null after construction.
            formatter = null; // Is reset when sent
		}

        protected string channelName;
        protected string objectName;
        /// <summary>
        /// Stays null from the constructor; any other value must be assigned by a derived class.
        /// </summary>
        protected IFormatter formatter;
        protected RemotingAdmin remotingAdmin;
	}
}
