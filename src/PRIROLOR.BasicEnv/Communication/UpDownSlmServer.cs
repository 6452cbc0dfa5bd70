/*
 * Hosts an UpDownServer for remote clients. The constructor fixes the local root and the model.
 * Initialize builds the server object, its stub registered under a fixed object name, and the
 * connection handler and Connection on a fixed port. Shutdown and Dispose tear these down again.
 * When a client disconnects, any file the server still holds open is closed, so the next client
 * starts without an open file.
 */
namespace PRIROLOR.BasicEnv.Communication
{
	using System;
	using System.IO;
	using PRIROLOR.Platform.Communication;
	using PRIROLOR.BasicEnv.Application;

	public class UpDownSlmServer : IDisposable
	{
		#region private fields
		private int							portNumber	=	40000;
		private string						objectName = "UpDownloadObject";
		private ServerConnectionHandler		serverConnectionHandler;
		private IRemotingStub				slmStub;
		private UpDownServer				slmObject;
		private	string						localRoot = "";
		private IModel						model;
		private Connection					connection;
		private	bool						fixedIP;
		#endregion


		#region constructor, destructor
		/// <summary>
		/// Leaves model null, so the hosted server's CanSynchronize reports false.
		/// </summary>
		public UpDownSlmServer(string localRoot)
		{
			this.localRoot = localRoot;
		}

		public UpDownSlmServer(string localRoot, IModel model, bool fixedIP)
		{
			this.localRoot = localRoot;
			this.fixedIP	=	fixedIP;
			try
			{
				// Creating the root here is best effort and a failure is ignored; Initialize only
				// checks that the path string is not empty.
				if(!Directory.Exists(localRoot))
				{
					Directory.CreateDirectory(localRoot);
				}
			}
			catch(Exception)
			{
			}

			this.model	=	model;
		}
		#endregion

		#region public methods
		public bool Initialize()
		{
			if(localRoot == null || localRoot == "")
				return false;

			slmObject	= new UpDownServer(localRoot, model);
			slmStub		= new StubUpDownServer(slmObject, objectName);
			if(slmStub==null)
			{
				slmStub=null;
				return false;
			}

			serverConnectionHandler	= new ServerConnectionHandler(portNumber, fixedIP);
			connection				=	new Connection(portNumber);
			serverConnectionHandler.DisconnectEvent += new System.EventHandler(this.serverConnectionHandler_DisconnectEvent);
			return true;
		}

		private void serverConnectionHandler_DisconnectEvent(object sender, EventArgs e)
		{
			if(slmObject!=null)
				slmObject.CloseFile();
		}


		/// <summary>
		/// Releases the connection handler but not the Connection, which only Dispose closes, so a
		/// full stop needs both calls.
		/// </summary>
		public void Shutdown()
		{
			if (this.slmStub != null)
			{
				this.slmStub=null;
			}
			if (this.serverConnectionHandler != null)
			{
				this.serverConnectionHandler.DisconnectEvent -= new System.EventHandler(this.serverConnectionHandler_DisconnectEvent);
				this.serverConnectionHandler.Dispose();
				this.serverConnectionHandler = null;
			}
			this.slmStub = null;
		}
		#endregion

		#region properties
		public ServerConnectionHandler ConnectionHandler
		{
			get{return this.serverConnectionHandler;}
		}
		#endregion

		#region IDisposable implementation
		public void Dispose()
		{
			lock(this)
			{
				if(connection!=null)
				{
					connection.Dispose();
					connection=null;
				}
			}
		}
		#endregion
	}
}
