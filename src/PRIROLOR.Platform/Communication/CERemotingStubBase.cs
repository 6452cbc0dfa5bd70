/*
 * Base for server-side stubs that receive remoting calls for a target object. The constructor
 * validates the object and its name, then registers the new stub under that name with the shared
 * RemotingAdmin. Derived classes implement Invoke to decode the argument buffer with the supplied
 * formatter, call the target, and write the reply through answerBuffer and answerBufferLength.
 * Both of those are passed by ref, so Invoke can replace the buffer and report its used length.
 */
namespace PRIROLOR.Platform.Communication
{
	using System;
	using PRIROLOR.Platform.Utility.Win32;
	
	/// <summary>
	/// Summary description for CERemotingStubBase.
	/// </summary>
	public abstract class CERemotingStubBase : IRemotingStub
	{
	

		//---------- Constructor -------------------------
		public CERemotingStubBase(object objBase, string objectName) {
			// All argument checks run before registration, so an invalid object or name never
			// reaches the administrator. Each failure is logged with a timestamp before the
			// exception is thrown.
			if ( objBase == null )
			{
				Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") + "CERemotingStubBase constructor - Object must not be null\r\n");
				throw new System.ArgumentNullException("objBase", "CERemotingStubBase constructor - Object must not be null");
			}
			if ( objectName == null )
			{
				Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") + "CERemotingStubBase constructor - Object name must not be null\r\n");
				throw new System.ArgumentNullException("objectName", "CERemotingStubBase constructor - Object name must not be null");
			}
			if ( objectName.Length == 0 )
			{
				Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") + "CERemotingStubBase constructor - Object name must not be empty\r\n");
				throw new System.ArgumentException("CERemotingStubBase constructor - Object name must not be empty", "objectName");
			}

			// ---------- Get the remoting administrator ------------------------
			remotingAdmin = RemotingAdmin.TheAdmin;   
			// ---------- Register this stub instance with the remoting administrator ------------------------			
            remotingAdmin.RegisterStub(objectName, this);

            // The target object and its name are kept here for Invoke and for the ObjectName and
            // Object properties.
            this.objBase = objBase;
            this.objectName = objectName;
        }

		// ---------- Properties ------------------------
        /// <summary>
        /// Name of the object that this stub represents
        /// </summary>
		public virtual string ObjectName  {get {return objectName;}}
		/// <summary>
		/// The object that this stub services calls for
		/// </summary>
		public virtual object Object {get {return objBase;}}


		// ---------- Methods ------------------------
		public abstract void Invoke(string methodName, byte[] argBuffer, IFormatter formatter, ref byte[] answerBuffer, ref int answerBufferLength);

       
		/// <summary>
		/// The target object whose methods Invoke is expected to call.
		/// </summary>
		protected object objBase;
		[CLSCompliant(false)] // Some compilers does not use lower case for strings, ie. uppper and lower case string version is separate.
		protected string objectName;

		/// <summary>
		/// Set from RemotingAdmin.TheAdmin in the constructor; the same instance holds the
		/// registration.
		/// </summary>
		protected RemotingAdmin remotingAdmin;
	}
}
