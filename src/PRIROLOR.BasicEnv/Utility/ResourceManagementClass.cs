using System;
using System.Net;
using System.IO;
using System.Collections;

namespace PRIROLOR.BasicEnv.Utility
{
	/// <summary>
	/// Summary description for ResourceManagementClass.
	/// </summary>
	public class ResourceManagementClass : IDisposable
	{
		#region Private members
		private bool disposed;
		/// <summary>
		/// Max number of disassemblies to be performed
		/// </summary>
		private const int ciDisassembleLimit = 5;
		// Constants to be used during disassembling the string
		private const string csAppText = "APP:";
		private const string csVerText = "VER:";
		private const string csHost = "HOST:";
		private const string csExpires = "EXPIRE:";
		private const string csRequires = "REQUIRES:";
		private const string csPermanent = "PERMANENT";
		private string resourceFilename = "";
		/// <summary>
		/// Serial number of the box for which this object is maintaining cretificates
		/// </summary>
		private string serialNo = "";
		
		/// <summary>
		/// Instance pointer to the object
		/// </summary>
		private ResourceFileManagerClass resourceFileHandler = null;
		/// <summary>
		/// Instance pointer to the object
		/// </summary>
		private LicenseEEPROMManagementClass eeprom = new LicenseEEPROMManagementClass();

		#region Moving License State definition

		/// <summary>
		/// NumberOfDesiredActions must stay last, because it sizes the action table.
		/// </summary>
		private enum DesiredActions
		{
			Install,
			Delete,
			MoveInFullVersion,
			MoveInUpgrade,
			MoveOut,
			NumberOfDesiredActions
		} // Enum DesiredActions

		/// <summary>
		/// NumberOfMovingLicenseStates must stay last, because it sizes the action table and is
		/// never a real state.
		/// </summary>
		public enum MovingLicenseStates
		{
			NotPresent,							// License is not installed at all
			Installed,							// License is installed and requirement is met
			TimeLimited,						// License is installed and time limited and requirement is met
			MovedInFullVersion,					// Corresponding license is installed and moved into hardware key and this is full version
			MovedInUpgrade,						// Corresponding license is installed and moved into hardware key and this is a upgrade license
			MovedOutFullVersion,				// License is resident in hardware key and this is a full version
			MovedOutUpgrade,					// License is resident in hardware key and this is an upgrade license
			RequirementMissing,					// License is installed but there is no license present as defined in the requirement
			NumberOfMovingLicenseStates			// Not a valid state
		} // Enum MovingLicenseStates

		private enum MovingLicenseActions
		{
			Install,
			Delete,
			MoveIn,
			MoveOut,
			RemoveRegistration,
			Deny,
			NumberOfMovingLicenseActions
		} // MovingLicenseActions

		/// <summary>
		/// The table is sized by the count members of both enums, so those members must stay last.
		/// </summary>
		private MovingLicenseActions [,] movingLicenseAction = new MovingLicenseActions [(int)MovingLicenseStates.NumberOfMovingLicenseStates,(int)DesiredActions.NumberOfDesiredActions];

		#endregion // Moving License State definition

		/// <summary>
		/// List of licences in the file
		/// </summary>
		/// <remarks>(uses RESOURCE_INFO class to store info)</remarks>
		private ArrayList licenses = new ArrayList();

		#endregion // Private members

		#region Public members

		public enum ResourceType
		{
			NotPresent,	// License is not present
			Valid,		// It's an permanent license
			Expires,	// It's a temporary or expiring license
			MovedIn,	// Is is a license which has been moved from box to Hardware key
			MovedOut,	// It's a license which has been moved from hardware key into box
			Invalid,	// License is corrupted
			Requires,	// Hardware requirement not met
			Moved		// License is moved
		} // Enum ResourceType

		public class RESOURCE_INFO
		{
			public string			Feature;			// Name of the application
			public int				Version;			// Version of application
			public string			Host;				// Host = serial number
			public DateTime			ExpireDate;			// In case of expiring licenses this variable has the expiry date and time
			public bool				Permanent;			// Permanent = True in case of a permanent license
			public ResourceType		State;				// State = Valid, Expires, MovedIn,MovedOut, Invalid...
			public string			Requirement;		// Requirement for this license
		} // RESOURCE_INFO

		/// <summary>
		/// Error codes
		/// </summary>
		public enum ErrorCodes
		{
			Success,					// Action succeded
			LicenseMovedOut,			// License is not present since it's moved out
			LicenseMovedIn,				// License is present since it's moved in, can't install this license
			BetterLicensePresent,		// Can't install because a license with higher version is already present
			MemoryAccessError,			// Access to harware memory failed
			UnknownError,				// Unknown error
			RequirementMissing,			// Requirement is not fulfilled, i.e. base license is not present
			InvalidSerialNumber			// Serial number in resource string doesn't match with that of this instance
		} // ErrorCodes

		public enum MovingResult
		{
			Success,
			AlreadyMovedIn,
			AlreadyMovedOut,
			UnknownFailure
		} // MovingResult

		public enum StartupState
		{
			OnlyValidation,					// Instance used for validation only, to be used in control clients
			ValidationAndRemoteControlClient,	// Instance used for validation and remote control, to be used in control clients
			ValidationAndRemoteControlServer	// Instance used for validation and remote control, to be used in control servers
				
		} // StartupState

		#endregion // Public members

		/// <summary>
		/// Calling Dispose again does nothing. After disposal the handlers are null, so the public
		/// methods that check them return false.
		/// </summary>
		private void Dispose (bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					disposed = true;
					if (resourceFileHandler != null)
					{
						resourceFileHandler.Dispose ();
						resourceFileHandler = null;
					}
					if (eeprom != null)
					{
						eeprom.Dispose ();
						eeprom = null;
					}
					if (licenses != null)
						licenses.Clear ();
				}
			}
		} // Dispose(bool)

		// Implement IDisposable.					
		// Do not make this method virtual.		
		// A derived class should not be able 
		// to override this method.				
		public void Dispose ()
		{																					
			// Take yourself off the Finalization queue                                 
			// to prevent finalization code for this object                             
			// from executing a second time.                                           
			GC.SuppressFinalize (this);                                              
 
			// Dispose of the resources.                                                 
			Dispose(true);			
		} // Dispose() 

		/// <summary>
		/// Creates the instance of the object and validates the arguments
		/// </summary>
		/// <param name="resourceFile">The file where certificates are stored</param>
		/// <param name="serialNo">Serial number of the box</param>
		/// <param name="ipAdr">IP Address</param>
		/// <remarks>Throws exception on validation of invalid arguments</remarks>
		public ResourceManagementClass (string resourceFile, string serialNo, IPAddress ipAdr)
			: this (resourceFile, serialNo, ipAdr, StartupState.ValidationAndRemoteControlClient)
		{
		} // ResourceManagementClass constructor

		/// <summary>
		/// Creates the instance of the object and validates the arguments
		/// </summary>
		/// <param name="resourceFile">The file where certificates are stored</param>
		/// <param name="serialNo">Serial number of the box</param>
		/// <param name="ipAdr">IP Address</param>
		/// <param name="startUpState">Indicates the intended usage of this instance</param>
		/// <remarks>Throws exception on validation of invalid arguments</remarks>
		public ResourceManagementClass (string resourceFile, string serialNo, IPAddress ipAdr, StartupState startUpState)
		{
			if ((resourceFile == null) || (resourceFile.CompareTo ("") == 0))
				throw new ArgumentException ("ResourceManagementClass->resourceFile");

			if ((serialNo == null) || (serialNo.CompareTo ("") == 0))
				throw new ArgumentException ("ResourceManagementClass->serialNo");

			this.resourceFilename = resourceFile;
			this.serialNo = serialNo;

			this.resourceFileHandler = new ResourceFileManagerClass (this.resourceFilename, this.serialNo);
		
			// The file and the hardware key are read once at construction, so the first Count and
			// indexer reads are already filled.
			Refresh ();

			InitializeStatesAndActions ();

		} // ResourceManagementClass constructor

		/// <summary>
		/// Returns the no of entries in the license file
		/// </summary>
		public int Count
		{
			get 
			{
				lock (this)
				{
					if (licenses != null)
						return licenses.Count;
					else
						return 0;
				}
			} // get Count

		} // get Count

		/// <summary>
		/// Returns the license at the specified index
		/// </summary>
		/// <param name="index">Index of license to be returned</param>
		public RESOURCE_INFO this [int index]
		{
			get 
			{
				lock (this)
				{
					RESOURCE_INFO	info;
					
					info = (RESOURCE_INFO)licenses [index];
				
					return info;
				}
			} // get this [int index]

		} // this [int index]

		/// <summary>
		/// Checks whether a license is installed for the application with the specified version
		/// </summary>
		/// <param name="application">Name of the application</param>
		/// <param name="version">Version of the application</param>
		/// <returns>True if it's a valid license</returns>
		public bool Valid (string application, int version)
		{
			lock (this)
			{
				if (resourceFileHandler == null)
					return false;

				MovingLicenseStates		resourceState = GetResourceState (application, version);
				switch (resourceState)
				{
					case MovingLicenseStates.Installed:
						this.errorCode = ErrorCodes.Success;
						return true;					

					case MovingLicenseStates.MovedInFullVersion:
					case MovingLicenseStates.MovedInUpgrade:
						this.errorCode = ErrorCodes.Success;
						return true;

					case MovingLicenseStates.MovedOutFullVersion:
					case MovingLicenseStates.MovedOutUpgrade:
						this.errorCode = ErrorCodes.LicenseMovedOut;
						return false;

					case MovingLicenseStates.NotPresent:
						this.errorCode = ErrorCodes.UnknownError;
						return false;

					// A time-limited license is valid, but errorCode keeps whatever value the
					// previous call left in it.
					case MovingLicenseStates.TimeLimited:
						// Valid from here
						return true;

					default:
						this.errorCode = ErrorCodes.UnknownError;
						return false;
				}
			}
		} // Valid

		/// <summary>
		/// Reads the resource file and puts it in a internal list
		/// </summary>
		/// <remarks>You may use this method after using Vaild function to make sure that the latest
		/// file will be used in the future</remarks>
		public void Refresh ()
		{
			lock (this)
			{
				if (resourceFileHandler != null)
					resourceFileHandler.Refresh ();

				if (eeprom != null)
					eeprom.Refresh ();

				licenses.Clear ();

				// Collect licenses from the file
				RESOURCE_INFO	info = new RESOURCE_INFO ();
				ResourceFileManagerClass.ResourceInfo		rInfo = new ResourceFileManagerClass.ResourceInfo ();

				// The file handler is required here, so this must not run after Dispose.
				int		iTotalNoOfLicenses = resourceFileHandler.Count;
				for (int iCount = 0; iCount < iTotalNoOfLicenses; iCount++)
				{
					rInfo = resourceFileHandler [iCount];

					info = new RESOURCE_INFO ();
				
					info.Feature		= rInfo.Application;
					info.Version		= rInfo.Version;
					info.Host			= rInfo.Host;
					info.Permanent		= rInfo.Permanent;
					info.ExpireDate		= rInfo.ExpiryDate;
					info.Requirement	= rInfo.Requirement;

					switch (rInfo.State)
					{
						case ResourceFileManagerClass.ResourceType.Valid:	// certificate is valid
							info.State		= ResourceType.Valid;
							break;

						case ResourceFileManagerClass.ResourceType.Expires:	// Expiring license
							info.State		= ResourceType.Expires;
							break;	

						case ResourceFileManagerClass.ResourceType.Requires:	// Requirement not met
							info.State		= ResourceType.Requires;
							break;

						case ResourceFileManagerClass.ResourceType.Moved:		// License is moved out..this info is to be used in other cases, not this info.State
							info.State		= ResourceType.MovedOut;
							break;

						case ResourceFileManagerClass.ResourceType.Invalid:	// Corrupted license
							info.State		= ResourceType.Invalid;
							break;
						
						default:			// Unknown error
							info.State		= ResourceType.NotPresent;
							break;
					}
					licenses.Add (info);
				}

				// Collect the info for licenses from the EEPROM
				int iNoOfEntries = eeprom.Count;
				LicenseEEPROMManagementClass.MoveInfo		moveInfo = new LicenseEEPROMManagementClass.MoveInfo ();
				info = new RESOURCE_INFO ();
				int		iMasterCount = licenses.Count;
				bool	found = false;
				string	application = "";
				string	targetApplication = "";
				string	requirement = "";
				int		version = 0;

				for (int iCount = 0; iCount < iNoOfEntries; iCount++)
				{
					moveInfo = eeprom [iCount];

					// Disassemble application
					application = moveInfo.Application;
					version = moveInfo.Version;
					requirement = "";
					// Hardware key entries whose third character is not '7' hold an upgrade,
					// packed as "BZ" plus two characters of the upgrade and two of its
					// requirement. This rebuilds both six-character names; for example, "BZ3412"
					// becomes application "BZ7234" with requirement "BZ7212". The same unpacking
					// is repeated in GetResourceState, and MoveResourceIn and MoveResourceOut pack
					// it the other way, so all four must change together.
					if (application [2] != '7')
					{
						requirement = "BZ72" + application [4] + application [5];
						application = "BZ72" + application [2] + application [3];
					}

					found = false;
					// Only the first iMasterCount entries come from the file, and they were added
					// in file order, so licenses[i] and resourceFileHandler[i] describe the same
					// certificate. Records added from the hardware key below are never matched
					// here.
					for (int iMasterLoop = 0; iMasterLoop < iMasterCount; iMasterLoop++)
					{
						info = (RESOURCE_INFO)licenses [iMasterLoop];
						// Only the first six characters of a certificate's feature are compared,
						// so a feature shorter than six characters throws here.
						targetApplication = info.Feature.Substring (0, 6);
						rInfo = (ResourceFileManagerClass.ResourceInfo)resourceFileHandler [iMasterLoop];
						if (application == targetApplication)
							if (rInfo.Version == version)
								if (requirement == rInfo.Requirement)
								{
									found = true;
									// A hardware key record overrides the file state: moved out
									// wins, and a file entry marked Moved is shown as Valid again
									// while the key still holds it normally.
									if (moveInfo.State == LicenseEEPROMManagementClass.LicenseEEPROMState.MovedOut)
										((RESOURCE_INFO)licenses [iMasterLoop]).State = ResourceType.MovedOut;
									else
										if ((moveInfo.State == LicenseEEPROMManagementClass.LicenseEEPROMState.MovedIn) && (rInfo.State == ResourceFileManagerClass.ResourceType.Moved))
											((RESOURCE_INFO)licenses [iMasterLoop]).State = ResourceType.Valid;
									break;
								}
					}
					// A hardware key record with no matching certificate still appears in the
					// list, with no host and with the current time as a placeholder expiry.
					if (found == false)
					{
						RESOURCE_INFO		infoNew = new RESOURCE_INFO ();
						infoNew.Feature = application;
						infoNew.Permanent = true;
						infoNew.ExpireDate = DateTime.UtcNow;
						infoNew.Host = "";
						infoNew.Requirement = requirement;
						infoNew.Version = moveInfo.Version;
						infoNew.State = (moveInfo.State == LicenseEEPROMManagementClass.LicenseEEPROMState.MovedOut) ? ResourceType.MovedOut : ResourceType.MovedIn;
						licenses.Add (infoNew);
					}
				}
			}
		} // Refresh		

		/// <summary>
		/// Installs new license
		/// </summary>
		/// <param name="resourceString">String of certificates</param>
		/// <remarks>You need to restart the process for which you have installed the license</remarks>
		public bool AddResource (string resourceString)
		{
			lock (this)
			{
				if (resourceFileHandler == null)
					return false;

				// Validate the input
				string application = "";
				int version = 0;
				string serialNo = "";
				DateTime expires = DateTime.UtcNow;
				bool permanent = false;
				string requirement = "";

				// Pare the resource string
				DisassembleString (resourceString, out application, out version, out serialNo, out expires, out permanent, out requirement);

				//Check for correct serial number
				if (serialNo != this.serialNo)
				{
					this.errorCode = ErrorCodes.InvalidSerialNumber;
					return false;
				}

				// The same monitor is taken again here. Re-entering a lock already held by this
				// thread does not block.
				lock (this)
				{
					// Validate the status of the resource
					MovingLicenseStates		resourceState = GetResourceState (application, version);
					// The action table decides whether installing is allowed for the current
					// state; any answer other than Install is refused, and the error code is set
					// from the state.
					MovingLicenseActions	action = movingLicenseAction [(int)resourceState, (int)DesiredActions.Install];

					if (action == MovingLicenseActions.Install)
					{
						this.errorCode = ErrorCodes.Success;
						// To be installed in normal way
						bool cResult = InstallLicense (resourceString);
						// The list is reloaded after the install attempt, whether it succeeded or
						// not, so indexer reads reflect the file.
						Refresh ();
						return cResult;
					}
					else
					{
						// Since we are not installing, we need to update the error code
						switch (resourceState)
						{
							case MovingLicenseStates.MovedInFullVersion:
							case MovingLicenseStates.MovedInUpgrade:
								this.errorCode = ErrorCodes.LicenseMovedIn;
								break;
							case MovingLicenseStates.MovedOutFullVersion:
							case MovingLicenseStates.MovedOutUpgrade:
								this.errorCode = ErrorCodes.LicenseMovedOut;
								break;
							default:
								this.errorCode = ErrorCodes.UnknownError;
								break;
						}
						return false;
					}
				}
			}
		} // AddResource		

		/// <summary>
		/// Removes the resource
		/// </summary>
		/// <param name="app">Name of the application</param>
		/// <param name="version">Version of the application</param>
		/// <remarks>You need to restart the process in order to affect this action</remarks>
		public bool RemoveResource (string app, int version)
		{
			lock (this)
			{
				if (resourceFileHandler != null)
				{
					MovingLicenseStates		resourceState = GetResourceState (app, version);
					MovingLicenseActions	action = movingLicenseAction [(int)resourceState, (int)DesiredActions.Delete];

					if (action == MovingLicenseActions.Delete)
					{
						bool		result = resourceFileHandler.RemoveResource (app, version);
						Refresh ();
						return result;
					}
				}
			}
			return false;
		} // RemoveResource

		/// <summary>
		/// Moves resource in hardware
		/// </summary>
		/// <remarks>You need to restart the process in order to affect this action</remarks>
		/// <param name="resourceString">String of certificates</param>
		/// <param name="app">Application name</param>
		/// <param name="version">Application version</param>
		public bool MoveResourceIn (string resourceString, string app, int version)
		{
			if (eeprom == null)
				return false;

			// These input checks happen before the lock is taken, and none of them sets ErrorCode.
			if ((app == null) || (app == ""))
				return false;

			if (version < 0)
				return false;

			if ((resourceString == null) || (resourceString == ""))
				return false;

			lock (this)
			{
				// Validate the input
				string application = "";
				int resourceVersion = 0;
				string serialNo = "";
				DateTime expires = DateTime.UtcNow;
				bool permanent = false;
				string requirement = "";

				// Pare the resource string
				DisassembleString (resourceString, out application, out resourceVersion, out serialNo, out expires, out permanent, out requirement);

				//Check for correct serial number
				if (serialNo != this.serialNo)
				{
					this.errorCode = ErrorCodes.InvalidSerialNumber;
					return false;
				}

				// A resource string carrying a REQUIRES entry is treated as an upgrade; without
				// one it is treated as a full version. The two use different columns of the action
				// table.
				DesiredActions desiredAction = DesiredActions.MoveInFullVersion;
				if (requirement != "")
					desiredAction = DesiredActions.MoveInUpgrade;
				
				MovingLicenseStates		resourceState = GetResourceState (app, version);
				MovingLicenseActions	action = movingLicenseAction [(int)resourceState, (int)desiredAction];

				switch (action)
				{
					case MovingLicenseActions.MoveIn:
					case MovingLicenseActions.RemoveRegistration:
						// Update the licence info in certificate store
						bool resourceMovedOut = false;
						// If the resource has been moved out, check whether same resource string is in file. If so then 
						if ((resourceState == MovingLicenseStates.MovedOutFullVersion) || (resourceState == MovingLicenseStates.MovedOutUpgrade))
						{
							int total = resourceFileHandler.Count;
							ResourceFileManagerClass.ResourceInfo		resInfo = new ResourceFileManagerClass.ResourceInfo ();
							for (int i = 0; i < total; i++)
							{
								resInfo = resourceFileHandler [i];
								if ((resInfo.Application.Substring (0, 6) == app) && (resInfo.Version == version) && (resInfo.State == ResourceFileManagerClass.ResourceType.Moved))
								{
									resourceMovedOut = true;
									break;
								}
							}
						}
						if (resourceMovedOut == false)
						{
							// Update the licence info from certificate store
							if (resourceFileHandler.AddResource (resourceString) == false)
							{
								Refresh ();
								return false;
							}
						}

						// Update the info in the EEPROM
						string target = application;
						if (desiredAction == DesiredActions.MoveInUpgrade)
							target = "BZ" + application [4] + application [5] + requirement [4] + requirement [5];
						LicenseEEPROMManagementClass.MovingResult		eepromResult = eeprom.MoveIn (target, version);
						if (eepromResult == LicenseEEPROMManagementClass.MovingResult.Succeeded)
						{
							Refresh ();
							return true;
						}
						// Restore the certificate store info
						resourceFileHandler.RemoveResource (app, version, true);
						break;

					default:
						return false;
				}
				Refresh ();
				return false;
			}
		} // MoveResourceIn	

		/// <summary>
		/// Moves resource out
		/// </summary>
		/// <remarks>You need to restart the process in order to affect this action</remarks>
		/// <param name="app">Application name</param>
		/// <param name="version">Application version</param>
		public bool MoveResourceOut (string app, int version)
		{
			if (eeprom == null)
				return false;

			if ((app == null) || (app == ""))
				return false;

			if (version < 0)
				return false;

			lock (this)
			{
				MovingLicenseStates		resourceState = GetResourceState (app, version);
				MovingLicenseActions	action = movingLicenseAction [(int)resourceState, (int)DesiredActions.MoveOut];

				if ((action == MovingLicenseActions.MoveOut) || (action == MovingLicenseActions.RemoveRegistration))
				{
					bool	result = false;
					string target = app;
					string resource = "";
					switch (resourceState)
					{
						case MovingLicenseStates.Installed:
						case MovingLicenseStates.MovedInFullVersion:
						case MovingLicenseStates.MovedInUpgrade:
							{
								// Scan through the resource info and pickup the resource
								int total = resourceFileHandler.Count;
								ResourceFileManagerClass.ResourceInfo		info = new ResourceFileManagerClass.ResourceInfo ();
								for (int i = 0; i < total; i++)
								{
									info = resourceFileHandler [i];
									if ((info.Application.Substring (0, 6) == app) && (info.Version == version))
									{
										resource = info.Application;
										if (info.Requirement != "")
											target = "BZ" + target [4] + target [5] + info.Requirement [4] + info.Requirement [5];
										result = true;
										break;
									}
								}
							}

							if (result == true)
							{
								// The hardware key is updated before the certificate is removed.
								// If the removal then fails, the move is undone on the key so the
								// license is not lost from both places.
								LicenseEEPROMManagementClass.MovingResult		moveResult = eeprom.MoveOut (target, version);
								if (moveResult == LicenseEEPROMManagementClass.MovingResult.Succeeded)
								{
									if (resourceFileHandler.RemoveResource (resource, version, true))
									{
										Refresh ();
										return true;
									}
									moveResult = eeprom.MoveIn (target, version);
								}
							}

							break;
				
						default:
							break;
					}
					Refresh ();
					return false;
				}
				else
					return false;
			}
		} // MoveResourceOut

		/// <summary>
		/// Holds the outcome of the last Valid, AddResource, MoveResourceIn or InstallLicense call.
		/// It is shared by all callers, so read it right after the call.
		/// </summary>
		private ErrorCodes errorCode = ErrorCodes.Success;
		public ErrorCodes	ErrorCode
		{
			get {return errorCode;}
		} // ErrorCode

		public void CleanUp ()
		{
			if (resourceFileHandler != null)
				resourceFileHandler.CleanUp ();
		} // CleanUp

		public MovingLicenseStates ResourceState (string application, int version)
		{
			return GetResourceState (application, version);
		} // MovingLicenseState

		#region Private functions not to be used by clients

		/// <summary>
		/// Rows are license states and columns are requested operations. Each cell gives the
		/// allowed action; Deny and any cell left unset refuse the request. RemoveRegistration
		/// means moving a license back whose record is already on the hardware key.
		/// </summary>
		private void InitializeStatesAndActions ()
		{
			movingLicenseAction [(int)MovingLicenseStates.NotPresent, (int)DesiredActions.Delete] = MovingLicenseActions.Deny;
			movingLicenseAction [(int)MovingLicenseStates.NotPresent, (int)DesiredActions.Install] = MovingLicenseActions.Install;
			movingLicenseAction [(int)MovingLicenseStates.NotPresent, (int)DesiredActions.MoveInFullVersion] = MovingLicenseActions.MoveIn;
			movingLicenseAction [(int)MovingLicenseStates.NotPresent, (int)DesiredActions.MoveInUpgrade] = MovingLicenseActions.MoveIn;
			movingLicenseAction [(int)MovingLicenseStates.NotPresent, (int)DesiredActions.MoveOut] = MovingLicenseActions.Deny;

			movingLicenseAction [(int)MovingLicenseStates.Installed, (int)DesiredActions.Delete] = MovingLicenseActions.Delete;
			movingLicenseAction [(int)MovingLicenseStates.Installed, (int)DesiredActions.Install] = MovingLicenseActions.Install;
			movingLicenseAction [(int)MovingLicenseStates.Installed, (int)DesiredActions.MoveInFullVersion] = MovingLicenseActions.Deny;
			movingLicenseAction [(int)MovingLicenseStates.Installed, (int)DesiredActions.MoveInUpgrade] = MovingLicenseActions.Deny;
			movingLicenseAction [(int)MovingLicenseStates.Installed, (int)DesiredActions.MoveOut] = MovingLicenseActions.MoveOut;

			movingLicenseAction [(int)MovingLicenseStates.TimeLimited, (int)DesiredActions.Delete] = MovingLicenseActions.Delete;
			movingLicenseAction [(int)MovingLicenseStates.TimeLimited, (int)DesiredActions.Install] = MovingLicenseActions.Install;
			movingLicenseAction [(int)MovingLicenseStates.TimeLimited, (int)DesiredActions.MoveInFullVersion] = MovingLicenseActions.MoveIn;
			movingLicenseAction [(int)MovingLicenseStates.TimeLimited, (int)DesiredActions.MoveInUpgrade] = MovingLicenseActions.MoveIn;
			movingLicenseAction [(int)MovingLicenseStates.TimeLimited, (int)DesiredActions.MoveOut] = MovingLicenseActions.Deny;

			movingLicenseAction [(int)MovingLicenseStates.MovedInFullVersion, (int)DesiredActions.Delete] = MovingLicenseActions.Deny;
			movingLicenseAction [(int)MovingLicenseStates.MovedInFullVersion, (int)DesiredActions.Install] = MovingLicenseActions.Deny;
			movingLicenseAction [(int)MovingLicenseStates.MovedInFullVersion, (int)DesiredActions.MoveInFullVersion] = MovingLicenseActions.Deny;
			movingLicenseAction [(int)MovingLicenseStates.MovedInFullVersion, (int)DesiredActions.MoveInUpgrade] = MovingLicenseActions.Deny;
			movingLicenseAction [(int)MovingLicenseStates.MovedInFullVersion, (int)DesiredActions.MoveOut] = MovingLicenseActions.RemoveRegistration;

			movingLicenseAction [(int)MovingLicenseStates.MovedInUpgrade, (int)DesiredActions.Delete] = MovingLicenseActions.Deny;
			movingLicenseAction [(int)MovingLicenseStates.MovedInUpgrade, (int)DesiredActions.Install] = MovingLicenseActions.Deny;
			movingLicenseAction [(int)MovingLicenseStates.MovedInUpgrade, (int)DesiredActions.MoveInFullVersion] = MovingLicenseActions.Deny;
			movingLicenseAction [(int)MovingLicenseStates.MovedInUpgrade, (int)DesiredActions.MoveInUpgrade] = MovingLicenseActions.Deny;
			movingLicenseAction [(int)MovingLicenseStates.MovedInUpgrade, (int)DesiredActions.MoveOut] = MovingLicenseActions.RemoveRegistration;

			movingLicenseAction [(int)MovingLicenseStates.MovedOutFullVersion, (int)DesiredActions.Delete] = MovingLicenseActions.Deny;
			movingLicenseAction [(int)MovingLicenseStates.MovedOutFullVersion, (int)DesiredActions.Install] = MovingLicenseActions.Deny;
			movingLicenseAction [(int)MovingLicenseStates.MovedOutFullVersion, (int)DesiredActions.MoveInFullVersion] = MovingLicenseActions.RemoveRegistration;
			movingLicenseAction [(int)MovingLicenseStates.MovedOutFullVersion, (int)DesiredActions.MoveInUpgrade] = MovingLicenseActions.Deny;
			movingLicenseAction [(int)MovingLicenseStates.MovedOutFullVersion, (int)DesiredActions.MoveOut] = MovingLicenseActions.Deny;

			movingLicenseAction [(int)MovingLicenseStates.MovedOutUpgrade, (int)DesiredActions.Delete] = MovingLicenseActions.Deny;
			movingLicenseAction [(int)MovingLicenseStates.MovedOutUpgrade, (int)DesiredActions.Install] = MovingLicenseActions.Deny;
			movingLicenseAction [(int)MovingLicenseStates.MovedOutUpgrade, (int)DesiredActions.MoveInFullVersion] = MovingLicenseActions.Deny;
			movingLicenseAction [(int)MovingLicenseStates.MovedOutUpgrade, (int)DesiredActions.MoveInUpgrade] = MovingLicenseActions.RemoveRegistration;
			movingLicenseAction [(int)MovingLicenseStates.MovedOutUpgrade, (int)DesiredActions.MoveOut] = MovingLicenseActions.Deny;

			movingLicenseAction [(int)MovingLicenseStates.RequirementMissing, (int)DesiredActions.Delete] = MovingLicenseActions.Delete;
			movingLicenseAction [(int)MovingLicenseStates.RequirementMissing, (int)DesiredActions.Install] = MovingLicenseActions.Deny;
			movingLicenseAction [(int)MovingLicenseStates.RequirementMissing, (int)DesiredActions.MoveInFullVersion] = MovingLicenseActions.Deny;
			movingLicenseAction [(int)MovingLicenseStates.RequirementMissing, (int)DesiredActions.MoveInUpgrade] = MovingLicenseActions.Deny;
			movingLicenseAction [(int)MovingLicenseStates.RequirementMissing, (int)DesiredActions.MoveOut] = MovingLicenseActions.MoveOut;
		} // InitializeStatesAndActions

		/// <summary>
		///	Separates the elements inside given string to
		///	resource type, version and serial number
		/// </summary>
		/// <param name="sourceString">Source string to disassemble</param>
		/// <param name="application">Name of the app</param>
		/// <param name="version">Version of the app</param>
		/// <param name="serialNo">Serial number</param>
		/// <param name="expires">Expiry date of a license</param>
		/// <param name="permanent">Indicates whether a license is permanent</param>
		/// <param name="requirement">Requirement for the application to run</param>
		private void DisassembleString (string sourceString, out string application, out int version, out string serialNo, out DateTime expires, out bool permanent, out string requirement)
		{
			application = "";
			version = -1;
			serialNo = "";
			expires = DateTime.UtcNow;
			permanent = false;
			requirement = "";

			if ((sourceString == null) || (sourceString == ""))
				return;
			
			// Fields are separated by single spaces, so a value containing a space is cut short.
			// Fewer than two tokens leaves all outputs at their defaults, with version at -1.
			string [] lines = sourceString.Split (' ');

			if ((lines == null) || (lines.Length < 2))
				return;

			int cTotalLines = lines.Length;
			int cFoundItems = 0;

			// Counting stops after five recognised fields. REQUIRES is never counted, so it must
			// appear before the count reaches five to be read.
			for (int cLoop = 0; cLoop < cTotalLines; cLoop++)
			{
				// Only the first occurrence of each key is expected at the start of a token.
				// Remove strips the key's length from the front, so a key appearing later in the
				// token leaves leading junk in the value.
				if (lines [cLoop].IndexOf (csAppText) != -1)						// APP:
				{
					application = lines [cLoop];							// In case App identifier is found then move the string ahead by 4 chars (to remove 'App:')
					application = application.Remove (0, csAppText.Length);	// and then remove the quotes
					application = application.Replace ("\"", "");

					cFoundItems++;
					if (cFoundItems == ciDisassembleLimit)
						break;
				}
				else
				{
					bool versionFound = false;
					if (lines [cLoop].IndexOf (csVerText) != -1)
					{
						string id = lines [cLoop];										// VER:
						id = id.Remove (0, csVerText.Length);
						id = id.Replace ("\"", "");
						// A VER: value that is not a decimal integer does not count as a version,
						// and the same token is then tested against the other keys.
						try
						{
							version = Convert.ToInt32 (id, 10);
							versionFound = true;
							cFoundItems++;
							if (cFoundItems == ciDisassembleLimit)
								break;
						}
						catch
						{
							// Check for other info
						}
					}
					if (!versionFound)
					{
						if (lines [cLoop].IndexOf (csHost) != -1)
						{
							string id = lines [cLoop];										// HOST:
							id = id.Remove (0, csHost.Length);
							id = id.Replace ("\"", "");
							serialNo = id;
							cFoundItems++;
							if (cFoundItems == ciDisassembleLimit)
								break;
						}
						else
							if (lines [cLoop].IndexOf (csExpires) != -1)
							// EXPIRE:
							{
								string id = lines [cLoop];										// Expire:
								id = id.Remove (0, csExpires.Length);
								id = id.Replace ("\"", "");
								if (id == csPermanent)
									permanent = true;
								else
								{
									try
									{
										// An unparseable expiry becomes the current time, so such
										// a license is treated as expiring now. "PERMANENT" sets
										// the flag and leaves expires at its default.
										expires = DateTime.Parse (id);
									}
									catch
									{
										expires = DateTime.UtcNow;
									}
								}

								cFoundItems++;
								if (cFoundItems == ciDisassembleLimit)
									break;
							}
							else
								if (lines [cLoop].IndexOf (csRequires) != -1)
								{
									string id = lines [cLoop];										// REQUIRES:
									id = id.Remove (0, csRequires.Length);
									id = id.Replace ("\"", "");
									requirement = id;
								}
					}
				}
			}
		} // DisassembleString

		/// <summary>
		/// Returns the state of the resource 
		/// </summary>
		/// <param name="application">Name of the application</param>
		/// <param name="version">Version of the application</param>
		private ResourceManagementClass.MovingLicenseStates GetResourceState (string application, int version)
		{
			// Check whether a license is moved in/out
			MovingLicenseStates eepromResult = MovingLicenseStates.NotPresent;
			try
			{
				if ((application == null) || (application == ""))
					return MovingLicenseStates.NotPresent;

				if (version < 0)
					return MovingLicenseStates.NotPresent;

				// Check for moved reources
				if (eeprom != null)
				{
					int entries = eeprom.Count;
					LicenseEEPROMManagementClass.MoveInfo		info = new LicenseEEPROMManagementClass.MoveInfo ();
					// The application argument must have at least six characters, otherwise
					// Substring throws and the catch below logs it.
					string checkApp = application.Substring (0, 6);
					string requirement = "";
					string resApp = "";
					for (int i = 0; i < entries; i++)
					{
						requirement = "";
						info = eeprom [i];
						resApp = info.Application;
						// Same unpacking as in Refresh, so an upgrade record is compared by its
						// rebuilt application name, and the requirement decides full version
						// against upgrade.
						if (resApp [2] != '7')
						{
							requirement = "BZ72" + resApp [4] + resApp [5];
							resApp = "BZ72" + resApp [2] + resApp [3];
						}
						if ((resApp == checkApp) && (info.Version == version))
						{
							if (info.State == LicenseEEPROMManagementClass.LicenseEEPROMState.MovedIn)
							{
								if (requirement == "")
									eepromResult = MovingLicenseStates.MovedInFullVersion;
								else
									eepromResult = MovingLicenseStates.MovedInUpgrade;
							}
							else
							{
								if (requirement == "")
									eepromResult = MovingLicenseStates.MovedOutFullVersion;
								else
									eepromResult = MovingLicenseStates.MovedOutUpgrade;
							}
							break;
						}
					}
				}
			}
			catch (Exception e)
			{
				try
				{
					StreamWriter sw = new StreamWriter ("eeprom.log");
					sw.WriteLine ("Failed in GetResourceState at " + DateTime.Now.ToLongTimeString () + " with " + e.Message);
					sw.Close ();
					sw = null;
				}
				catch
				{
				}
			}

			MovingLicenseStates		internalResult = MovingLicenseStates.NotPresent;
			bool	resourceMovedOut = false;
			if (resourceFileHandler != null)
			{
				ResourceFileManagerClass.ResourceInfo		info;
				if (this.resourceFileHandler.ValidResource (application, version, out info))
				{
					switch (info.State)
					{
						case ResourceFileManagerClass.ResourceType.Valid:		// Permanent license
						case ResourceFileManagerClass.ResourceType.Requires:	// Requirement
							internalResult = MovingLicenseStates.Installed;
							break;
						case ResourceFileManagerClass.ResourceType.Expires:		// Temporary license
							internalResult = MovingLicenseStates.TimeLimited;
							break;
						case ResourceFileManagerClass.ResourceType.Moved:		// Ignore this license, since it's a moved one
							resourceMovedOut = true;
							break;
							
					}
				}
				else
					if (info.State == ResourceFileManagerClass.ResourceType.Requires)
					{
						internalResult = MovingLicenseStates.RequirementMissing;
					}
			}				
			// A license recorded as moved out on the hardware key takes priority over anything the
			// certificate file says.
			if ((eepromResult == MovingLicenseStates.MovedOutFullVersion) || (eepromResult == MovingLicenseStates.MovedOutUpgrade))
				return eepromResult;
			
			// A certificate marked Moved does not count as installed. Only a moved-in full version
			// found on the key is reported instead; otherwise the license is NotPresent.
			if (resourceMovedOut)
			{
				switch (eepromResult)
				{
					case MovingLicenseStates.MovedInFullVersion: // There is no license
					case MovingLicenseStates.MovedOutUpgrade:	// There is no license
						return eepromResult;
				}
				return MovingLicenseStates.NotPresent;
			} // else return internal state
			return internalResult;
		} // GetResourceState

		/// <summary>
		/// Installs the given license
		/// </summary>
		/// <remarks>It may replace or refuse license installation depending upon version number</remarks>
		private bool InstallLicense (string resourceString)
		{
			errorCode = ErrorCodes.UnknownError;
			bool	install = false;
			bool	delete = false;
			int		total = resourceFileHandler.Count;
			install = false;
			delete = false;
			bool	feature = false;
			
			string application = "";
			int version = 0;
			string serialNo = "";
			DateTime expires = DateTime.UtcNow;
			bool permanent = false;
			string requirement = "";

			DisassembleString (resourceString, out application, out version, out serialNo, out expires, out permanent, out requirement);

			if (serialNo != this.serialNo)
			{
				errorCode = ErrorCodes.InvalidSerialNumber;
				return false;
			}

			ResourceFileManagerClass.ResourceInfo		info = new ResourceFileManagerClass.ResourceInfo ();
			for (int i = 0; i < total; i++)
			{
				info = resourceFileHandler [i];
				// The first certificate of the same six-character application decides the outcome.
				// A newer version replaces it; a temporary one is only replaced by a permanent
				// one.
				if (info.Application.Substring (0, 6) == application)
				{
					feature = true;
					if (version > info.Version)
					{
						install = true;
						// The older certificate is deleted when the new one is permanent or the
						// old one is temporary. Otherwise both are kept, so an older permanent
						// license survives a newer temporary one.
						if ((permanent == true) || (info.Permanent == false))
							delete = true;

						errorCode = ErrorCodes.Success;
						break;
					}
					else
						if (version == info.Version)
						{
							if (permanent == true)
							{
								if (info.Permanent == false)
								{
									install = true;
									delete = true;
									errorCode = ErrorCodes.Success;
									break;
								}
							}
							// At equal version, only a temporary certificate with a later expiry
							// is replaced.
							if (expires > info.ExpiryDate)
							{
								if (info.Permanent == false)
								{
									install = true;
									delete = true;
									errorCode = ErrorCodes.Success;
									break;
								}
							}
							errorCode = ErrorCodes.BetterLicensePresent;
							return false;
						}
						else
						{
							errorCode = ErrorCodes.BetterLicensePresent;
							return false;
						}
				}
			}

			// Delete the same feature with lesser version
			if (delete)
				RemoveResource (info.Application, info.Version);

			// If a license for another version doesn't exist, then install the resource
			if (!feature || install)
			{
				if (resourceFileHandler.AddResource (resourceString))
				{
					errorCode = ErrorCodes.Success;
				}
				else
					return false;
			}
			else
			{
				errorCode = ErrorCodes.UnknownError;
				return false;
			}
			return true;
		} // InstallLicense

		#endregion // Private functions not to be used by clients
	} // ResourceManagementClass
} // PRIROLOR.BasicEnv.Utility
