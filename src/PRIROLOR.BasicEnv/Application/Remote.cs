/*
 * Hosts a model for remote access. The constructor creates a server connection handler and a
 * connection on the same port, wraps the model in a ModelFacade and a PersistentDataServer, and
 * builds stubs for them named ModelFacadeObject and PersistentDataObject. As an IModelUser, most
 * callbacks do nothing, every QueryUser answers Yes, and only template loads are forwarded to the
 * facade. A disconnect event from either connection object resets the facade with empty
 * credentials. Disposal tears these objects down and marks the instance disposed, after which
 * TheServerConnectionHandler returns null.
 */
using System;

using PRIROLOR.Platform.Communication;

namespace PRIROLOR.BasicEnv.Application
{
	public class Remote : IModelUser, IDisposable
	{

		#region Ctors and dtors

		public Remote(IModel model, int port)
		{
			serverConnectionHandler = new ServerConnectionHandler(port,true);
			serverConnectionHandler.DisconnectEvent += connection_DisconnectEvent;
			connection = new Connection(port);
			connection.DisconnectEvent += connection_DisconnectEvent;

			modelFacade = new ModelFacade(model);
			stub = new StubIModelFacade(modelFacade, "ModelFacadeObject");
			// The PersistentDataServer is given both connection objects, and Dispose releases it
			// before the handler and the connection it received.
			persistentDataServer = new PersistentDataServer(model, serverConnectionHandler, connection);
			stubPersistentData = new StubIPersistentDataFacade(persistentDataServer, "PersistentDataObject");
		}

		#endregion

		public ServerConnectionHandler TheServerConnectionHandler
		{
			get 
			{ 
				// After disposal this returns null instead of the disposed handler.
				if (disposed)
				{
					return null;
				}
				else
				{
					return serverConnectionHandler; 
				}
			}
		}

		#region Events

		public virtual event EventHandler Loaded
		{
			// Synchronized accessors lock on this instance, which is the same object Dispose(bool)
			// locks.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add 
			{ 
				loaded += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove 
			{ 
				loaded -= value;
			}
		}
		#endregion


		#region IModelUser Members

		public virtual string Name 
		{
			get
			{
				return "Remote";
			}
		}

		public virtual void AttachParameters()
		{
		}
		public virtual void InitializeUserFinished()
		{
		}
		public virtual void CancelLogin()
		{
		}

		public virtual void DetachParameters()
		{
		}
		public virtual void LoadProject(IPersistentDataProject project)
		{
		}
		public virtual void LoadTemplate(IPersistentDataTemplate template)
		{
			// Ignored after disposal; otherwise only the template's Path is handed to the facade.
			if (!disposed)
			{
				modelFacade.NameOfTemplateToLoad(template.Path);
			}
		}

		public virtual void ShowLogin(IPersistentDataUser currentUser, IPersistentDataUser lastUser, out IPersistentDataUser newUser)
		{
			newUser = null;
		}
		
		public PopUpAnswer QueryUser(string text, PopUpButtons buttons, PopUpSeverity severity)
		{
			return PopUpAnswer.Yes;
		}
		public PopUpAnswer QueryUser(string text, PopUpButtons buttons, PopUpSeverity severity, string checkBoxText)
		{
			return PopUpAnswer.Yes;
		}
		public IDisplayMessage ReserveMessage()
		{
			return null;
		}
		
		public virtual void Save(string path)
		{
		}
		public virtual IDisplayMessage ShowMessage(string text, PopUpSeverity severity)
		{
			return null;
		}

		public virtual IDisplayMessage ShowMessage(string text, PopUpSeverity severity, int seconds)
		{
			return null;
		}

		public virtual void Shutdown(ShutdownReason reason)
		{
		}

		public virtual void Suspend()
		{
		}

		public virtual void UnloadProjectAndTemplate()
		{
		}

		public virtual void UnSuspend()
		{
		}

		public virtual void WaitBusy(bool start)
		{
		}
		public virtual void WaitPage(bool start)
		{
		}
		public void ChangeTemplateViewerPageMode(IPersistentDataTemplate template, IPersistentDataProject viewerProject)
		{
		}
		public void ChangeTemplateSetupPageMode(IPersistentDataTemplate template)
		{
		}
		public void ChangeTemplateSafeMode()
		{
		}
		public void DisablePowerOff()
		{
		}
		public void EnablePowerOff()
		{
		}
		public bool UserInterFaceLock
		{
			set
			{
			}
		}

		public void SetSafeMode(bool on)
		{
		}

		#endregion


		#region IDisposable Members

		public virtual void Dispose()
		{
			// Finalization is suppressed before releasing, so the finalizer does not run
			// Dispose(false) after an explicit Dispose.
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		protected void Dispose(bool disposing)
		{			
			if (!disposed)
			{
				lock(this)
				{
					if (disposing)
					{	
						persistentDataServer.Dispose();
						serverConnectionHandler.Dispose();
						// Unhooks the connection's disconnect handler and then calls it directly
						// with a null sender, so the facade is reset once before the connection is
						// disposed.
						connection.DisconnectEvent -= connection_DisconnectEvent;
						connection_DisconnectEvent(null, new EventArgs());
						connection.Dispose();
						modelFacade.Dispose();
					}
					disposed = true;
				}
			}
		}

		// destructor 
		~Remote()
		{			
			// Runs with disposing set to false, so only the disposed flag is set and the managed
			// members are left alone.
			Dispose(false);
		}

		#endregion
		
		protected internal virtual void OnLoaded()
		{
			// Raises Loaded with empty arguments, but only when at least one handler is attached.
			if (loaded != null)
				loaded(this, System.EventArgs.Empty);
		}

		#region Events handlers

		private void connection_DisconnectEvent(object sender, System.EventArgs e)
		{
			try
			{
				// Resets with an empty name and password. An UnauthorizedAccessException from
				// Reset is caught and ignored, so that failure does not leave the disconnect
				// handler.
				if (modelFacade != null)
					modelFacade.Reset(String.Empty, String.Empty);
			}
			catch (System.UnauthorizedAccessException)
			{
			}
		}

		#endregion


		#region Private and protected fields

		private EventHandler loaded;

		private bool disposed = false;
		private ServerConnectionHandler serverConnectionHandler;
		private Connection connection;
		private IRemotingStub stub;

		private ModelFacade modelFacade;
		private PersistentDataServer persistentDataServer;
		private StubIPersistentDataFacade stubPersistentData;
	
		#endregion
	}
}
