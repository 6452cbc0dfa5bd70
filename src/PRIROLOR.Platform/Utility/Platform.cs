/*
 * Finds and caches Windows registry keys under a fixed vendor root and a "Platform" subkey below
 * it, in either the current-user or the local-machine hive. Public methods accept only the exact
 * Registry.CurrentUser or Registry.LocalMachine objects, compared by reference; current-user keys
 * are asked for writable and local-machine keys read-only. Application and component keys are
 * named from a trimmed name and a four-part version, then cached in one dictionary per hive
 * through GetRegistryKeyComponent. The root and platform keys are cached in single fields through
 * GetRegistryKey. Cache writes happen under one shared lock, and a failure to open or create a key
 * yields null rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// The 'Platform' class is been a static class.
	/// </summary>
	public static class Platform
	{
		/// <summary>
		/// A 'System.Version' object with the 'product version' of the platform.
		/// </summary>
		public static System.Version ProductVersion
		{
			// Returns the version of the assembly that contains this class, so it is the same
			// value the Version property returns.
			get
			{
				System.Reflection.AssemblyName assemblyName;

				assemblyName
					= System.Reflection.Assembly.GetExecutingAssembly().GetName();

				return assemblyName.Version;
			}
		}
		
		/// <summary>
		/// Get the registry key for a given application.
		/// </summary>
		/// <param name="topKey">Is a 'Microsoft.Win32.RegistryKey'
		/// ('Registry.CurrentUser' or 'Registry.LocalMachine').</param>
		/// <param name="applicationName">Is a string with the name of
		/// the application.</param>
		/// <param name="version">Is the 'System.Version' reference
		/// object with the version of the application.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// Occurs when the 'topKey' argument is none of the values:
		/// "Registry.LocalMachine" or "Registry.CurrentUser")
		/// </exception>
		/// <returns>Returns a 'Microsoft.Win32.RegistryKey' with
		/// the key for the application.</returns>
		public static Microsoft.Win32.RegistryKey GetRegistryKeyApplication
			(Microsoft.Win32.RegistryKey topKey,
			string applicationName,
			System.Version version)
		{
			string registryKeyName;

			registryKeyName
				= GetRegistryKeyNameApplication(applicationName, version);

			// Only the static Registry.CurrentUser object matches by reference, so a key opened
			// separately on the same hive falls through to the exception.
			if (object.ReferenceEquals(topKey, Microsoft.Win32.Registry.CurrentUser)
				== true)
			{
				return GetRegistryKeyComponent
					(m_registryKeyCurrentUserApplications,
					topKey, registryKeyName, true);
			}
			else if (object.ReferenceEquals(topKey, Microsoft.Win32.Registry.LocalMachine)
				== true)
			{
				return GetRegistryKeyComponent
					(m_registryKeyLocalMachineApplications,
					topKey, registryKeyName, false);
			}
			else
			{
				throw new System.ArgumentOutOfRangeException
					("topKey",
					"Platform.GetRegistryKeyApplication - "
					+ "the 'topKey' argument must be"
					+ " 'Registry.LocalMachine' or 'Registry.CurrentUser");
			}
		}

		public static string GetRegistryKeyNameApplication
			(string applicationName,
			System.Version version)
		{
			string registryKeyName;

			// Trimming first means a name of only spaces fails the blank check below, and the
			// trimmed text is what goes into the key name.
			if (applicationName != null)
			{
				applicationName = applicationName.Trim();
			}

			if ((applicationName == null)
				|| (applicationName.Length == 0))
			{
				throw new System.ArgumentException
					("Platform.GetRegistryKeyNameApplication - "
					+ "the 'applicationName' must not be"
					+ " 'null' or blank",
					"applicationName");
			}

			if (version == null)
			{
				throw new System.ArgumentException
					("Platform.GetRegistryKeyNameApplication -"
					+ " the 'version' must not be 'null'", "version");
			}

			// A Version built from only two or three parts reports -1 for Build or Revision and is
			// rejected here, so only full four-part versions reach ToString(4) below.
			if ((version.Major < 0)
				|| (version.Minor < 0)
				|| (version.Build < 0)
				|| (version.Revision < 0))
			{
				throw new System.ArgumentException
					(string.Format(CultureInfo.InvariantCulture,
					"Platform.GetRegistryKeyNameApplication - "
					+ "the 'version' specified (value: '{0}') is invalid'",
					version.ToString(4)), "version");
			}
		
			registryKeyName = RegistryKeyNameBK
				+ applicationName.Replace('\\', '_')
				+ "\\"
				+ version.ToString(4);

			return registryKeyName;
		}

		public static Microsoft.Win32.RegistryKey GetRegistryKeyBK
			(Microsoft.Win32.RegistryKey topKey)
		{
			if (object.ReferenceEquals(topKey, Microsoft.Win32.Registry.CurrentUser)
				== true)
			{
				// checkDisposed is false, so once the field holds a key, later calls return it
				// without checking whether it was closed. A null result leaves the field null, so
				// the next call tries to open the key again.
				return GetRegistryKey(ref m_registryKeyCurrentUserBK,
					topKey, RegistryKeyNameBK, true, false);
			}
			else if (object.ReferenceEquals(topKey, Microsoft.Win32.Registry.LocalMachine)
				== true)
			{
				return GetRegistryKey(ref m_registryKeyLocalMachineBK,
					topKey, RegistryKeyNameBK, false, false);
			}
			else
			{
				throw new System.ArgumentOutOfRangeException
					("topKey",
					"Platform.GetRegistryKeyBK - "
					+ "the 'topKey' argument must be"
					+ " 'Registry.LocalMachine' or 'Registry.CurrentUser");
			}
		}

		public static Microsoft.Win32.RegistryKey GetRegistryKeyPlatform
			(Microsoft.Win32.RegistryKey topKey)
		{
			if (object.ReferenceEquals(topKey, Microsoft.Win32.Registry.CurrentUser)
				== true)
			{
				return GetRegistryKey(ref m_registryKeyCurrentUserPlatform,
					topKey, RegistryKeyNamePlatform, true, false);
			}
			else if (object.ReferenceEquals(topKey, Microsoft.Win32.Registry.LocalMachine)
				== true)
			{
				return GetRegistryKey(ref m_registryKeyLocalMachinePlatform,
					topKey, RegistryKeyNamePlatform, false, false);
			}
			else
			{
				throw new System.ArgumentOutOfRangeException
					("topKey",
					"Platform.GetRegistryKeyPlatform - "
					+ "the 'topKey' argument must be"
					+ " 'Registry.LocalMachine' or 'Registry.CurrentUser");
			}
		}

		/// <summary>
		/// Get the registry key for a given platform component.
		/// </summary>
		/// <param name="topKey">Is a 'Microsoft.Win32.RegistryKey'
		/// ('Registry.CurrentUser' or 'Registry.LocalMachine').</param>
		/// <param name="componentName">Is a string with the name of
		/// the component.</param>
		/// <param name="version">Is the 'System.Version' reference
		/// object with the version of the platform component.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// Occurs when the 'topKey' argument is none of the values:
		/// "Registry.LocalMachine" or "Registry.CurrentUser")
		/// </exception>
		/// <returns>Returns a 'Microsoft.Win32.RegistryKey' with
		/// the key for the platform component.</returns>
		public static Microsoft.Win32.RegistryKey GetRegistryKeyPlatformComponent
			(Microsoft.Win32.RegistryKey topKey,
			string componentName,
			System.Version version)
		{
			string registryKeyName;

			registryKeyName
				= GetRegistryKeyNameComponent(componentName, version);

			if (object.ReferenceEquals(topKey, Microsoft.Win32.Registry.CurrentUser)
				== true)
			{
				return GetRegistryKeyComponent
					(m_registryKeyCurrentUserComponents,
					topKey, registryKeyName, true);
			}
			else if (object.ReferenceEquals(topKey, Microsoft.Win32.Registry.LocalMachine)
				== true)
			{
				return GetRegistryKeyComponent
					(m_registryKeyLocalMachineComponents,
					topKey, registryKeyName, false);
			}
			else
			{
				throw new System.ArgumentOutOfRangeException
					("topKey",
					"Platform.GetRegistryKeyPlatformComponent - "
					+ "the 'topKey' argument must be"
					+ " 'Registry.LocalMachine' or 'Registry.CurrentUser");
			}
		}

		public static string GetRegistryKeyNameComponent
			(string componentName,
			System.Version version)
		{
			string registryKeyName;
			
			if (componentName != null)
			{
				componentName = componentName.Trim();
			}
			
			// Same rules as the application name. The message text still speaks of
			// 'applicationName', but the parameter named in the exception is "componentName".
			if ((componentName == null)
				|| (componentName.Length == 0))
			{
				throw new System.ArgumentException
					("Platform.GetRegistryKeyNameApplication - "
					+ "the 'applicationName' must not be"
					+ " 'null' or blank",
					"componentName");
			}
			
			if (version == null)
			{
				throw new System.ArgumentException
					("Platform.GetRegistryKeyNameApplication -"
					+ " the 'version' must not be 'null'", "version");
			}
			
			if ((version.Major < 0)
				|| (version.Minor < 0)
				|| (version.Build < 0)
				|| (version.Revision < 0))
			{
				throw new System.ArgumentException
					(string.Format(CultureInfo.InvariantCulture,
					"Platform.GetRegistryKeyNameComponent - "
					+ "the 'version' specified (value: '{0}') is invalid'",
					version.ToString(4)), "version");
			}

			registryKeyName = RegistryKeyNamePlatform
				+ componentName.Replace('\\', '_')
				+ "\\"
				+ version.ToString(4);
			
			return registryKeyName;
		}
		
		/// <summary>
		/// A 'System.Version' object with the version of the platform.
		/// </summary>
		public static System.Version Version
		{
			get
			{
				System.Reflection.AssemblyName assemblyName;

				assemblyName
					= System.Reflection.Assembly.GetExecutingAssembly().GetName();

				return assemblyName.Version;
			}
		}

		/// <summary>
		/// Reports true only when reading Name throws ObjectDisposedException, which RegistryKey
		/// does once it has been closed. Null and any other exception count as not disposed, and
		/// GC.KeepAlive only consumes the value that was read.
		/// </summary>
		private static bool CheckRegistryKeyDisposed(Microsoft.Win32.RegistryKey registryKey)
		{
			if (registryKey == null)
			{
				return false;
			}
			
			try
			{
				System.GC.KeepAlive(registryKey.Name);
				return false;
			}
			catch (System.ObjectDisposedException)
			{
				return true;
			}
			catch (System.Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// The ref parameter lets the method replace the caller's cache field or local in place. A
		/// disposed key is checked once outside the lock and again inside it, so only one thread
		/// clears and reopens it. The recursive call passes checkDisposed as false and goes
		/// straight to opening.
		/// </summary>
		private static RegistryKey GetRegistryKey(ref RegistryKey registryKey,
			RegistryKey topKey, string keyName,
			bool writable, bool checkDisposed)
		{
			if (registryKey != null)
			{
				if (!checkDisposed)
				{
					return registryKey;
				}

				if (!CheckRegistryKeyDisposed(registryKey))
				{
					return registryKey;
				}

				lock (m_lockObject)
				{
					if (CheckRegistryKeyDisposed(registryKey))
					{
						registryKey = null;

						return GetRegistryKey(ref registryKey,
							topKey, keyName, writable, false);
					}
				}
			}

			lock (m_lockObject)
			{
				if (registryKey != null)
				{
					if (!checkDisposed)
					{
						return registryKey;
					}

					if (!CheckRegistryKeyDisposed(registryKey))
					{
						return registryKey;
					}

					// Monitor locks are reentrant, so taking m_lockObject again while this thread
					// already holds it does not block.
					lock (m_lockObject)
					{
						if (CheckRegistryKeyDisposed(registryKey))
						{
							registryKey = null;

							return GetRegistryKey(ref registryKey,
								topKey, keyName, writable, false);
						}
					}
				}

				// The writable open is tried first. If it throws or finds nothing and writable was
				// asked for, a read-only open follows, so a caller wanting write access can get a
				// read-only key. The key is created only when both give nothing, and every
				// exception is swallowed, so the result may be null.
				try
				{
					registryKey = topKey.OpenSubKey(keyName, writable);
				}
				catch (System.Exception)
				{
				}

				if (registryKey == null)
				{
					if (writable)
					{
						try
						{
							registryKey = topKey.OpenSubKey(keyName, false);
						}
						catch (System.Exception)
						{
						}
					}
				}

				if (registryKey == null)
				{
					try
					{
						registryKey = topKey.CreateSubKey(keyName);
					}
					catch (System.Exception)
					{
					}
				}
			}

			return registryKey;
		}

		/// <summary>
		/// Ends with a backslash so that names can be appended directly; RegistryKeyNamePlatform
		/// and both name builders rely on this.
		/// </summary>
		public static readonly string RegistryKeyNameBK
			= "SOFTWARE\\" + "Example Instruments" + "\\";

		public static readonly string RegistryKeyNamePlatform
			= RegistryKeyNameBK + "Platform" + "\\";

		/// <summary>
		/// One lock covers the four single-key fields and the four dictionaries, so opening,
		/// replacing and adding keys happen one at a time across the whole class.
		/// </summary>
		private static object m_lockObject = new object();

		/// <summary>
		/// Filled lazily by GetRegistryKeyBK and GetRegistryKeyPlatform, one field per hive; null
		/// until the first successful open or create.
		/// </summary>
		private static RegistryKey m_registryKeyLocalMachineBK;

		private static RegistryKey m_registryKeyCurrentUserBK;

		private static RegistryKey m_registryKeyLocalMachinePlatform;

		private static RegistryKey m_registryKeyCurrentUserPlatform;

		/// <summary>
		/// Keyed by the full subkey name from the name builders. A value may be null when both
		/// opening and creating the key failed.
		/// </summary>
		private static Dictionary<string, RegistryKey>
			m_registryKeyLocalMachineApplications
			= new Dictionary<string, RegistryKey>();

		private static Dictionary<string, RegistryKey>
			m_registryKeyCurrentUserApplications
			= new Dictionary<string, RegistryKey>();

		private static Dictionary<string, RegistryKey>
			m_registryKeyLocalMachineComponents
			= new Dictionary<string, RegistryKey>();

		private static Dictionary<string, RegistryKey>
			m_registryKeyCurrentUserComponents
			= new Dictionary<string, RegistryKey>();

		/// <summary>
		/// Caches one key per full key name in the given dictionary. Every lookup is made under the
		/// lock, and a miss is looked up again before the add, so only one thread opens and adds a
		/// given key. A null result from GetRegistryKey is also stored, and
		/// CheckRegistryKeyDisposed(null) returns false, so that null is returned on later calls.
		/// </summary>
		private static RegistryKey GetRegistryKeyComponent
			(Dictionary<string, RegistryKey> registryKeys,
			RegistryKey topKey, string keyName, bool writable)
		{
			RegistryKey registryKeyTemp;
			bool found;

			lock (m_lockObject)
			{
				found = registryKeys.TryGetValue(keyName, out registryKeyTemp);
			}

			if (found == false)
			{
				lock (m_lockObject)
				{
					// On a miss, TryGetValue leaves registryKeyTemp null, so GetRegistryKey opens
					// a fresh key. Through the ref argument, registryKeyTemp then holds the same
					// key that is stored and returned.
					if (registryKeys.TryGetValue(keyName, out registryKeyTemp) == false)
					{
						registryKeys.Add(keyName,
							GetRegistryKey(ref registryKeyTemp, topKey,
							keyName, writable, false));

						return registryKeyTemp;
					}
				}
			}

			// A cached key that was closed elsewhere is replaced: the entry is removed, the local
			// is cleared so GetRegistryKey opens a new key, and that key is stored and returned.
			// The check is repeated inside the lock so two threads do not both replace it.
			if (CheckRegistryKeyDisposed(registryKeyTemp))
			{
				lock (m_lockObject)
				{
					if (CheckRegistryKeyDisposed(registryKeyTemp))
					{
						registryKeys.Remove(keyName);

						registryKeyTemp = null;

						registryKeys.Add(keyName,
							GetRegistryKey(ref registryKeyTemp, topKey,
							keyName, writable, false));
					}
				}
			}
			return registryKeyTemp;
		}
	}
}
