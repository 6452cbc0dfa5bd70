using System;
using Microsoft.Win32;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Implementation of the storage manager.
	/// </summary>
	public class StorageManager : IStorageManager
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public StorageManager()
		{
		}

		#region Private methods.
		/// <summary>
		/// Opens the medias key.
		/// </summary>
		/// <param name="writeAccess">
		/// True to indicate that the key should be writeable.
		/// </param>
		/// <returns>
		/// The registry key holding the registered medias.
		/// </returns>
		RegistryKey GetMediasKey(bool writeAccess)
		{
			RegistryKey regKey;

			if (writeAccess)
			{
				// Write access creates any missing key along the path, so registering works on a
				// machine where nothing has been registered yet.
				using (RegistryKey aLocalMachineKey = Registry.LocalMachine)
				{
					using (RegistryKey softwareKey = aLocalMachineKey.OpenSubKey(@"SOFTWARE", true))
					{
						using (RegistryKey bkAssocKey = softwareKey.CreateSubKey(@"Contoso Instruments"))
						{
							using (RegistryKey dirSegKey = bkAssocKey.CreateSubKey(@"Platform"))
							{
								using (RegistryKey modKey = dirSegKey.CreateSubKey(@"Storage"))
								{
									// Only this key outlives the method. The caller owns it and
									// must dispose it; every enclosing key is closed here.
									regKey = modKey.CreateSubKey(@"Medias");
								}
							}
						}
					}
				}
			}
			else
			{
				// Read access opens keys without creating them. If any key along the path is
				// absent, OpenSubKey returns null and the next step throws NullReferenceException;
				// callers catch this.
				using (RegistryKey aLocalMachineKey = Registry.LocalMachine)
				{
					using (RegistryKey softwareKey = aLocalMachineKey.OpenSubKey(@"SOFTWARE"))
					{
						using (RegistryKey bkAssocKey = softwareKey.OpenSubKey(@"Contoso Instruments"))
						{
							using (RegistryKey dirSegKey = bkAssocKey.OpenSubKey(@"Platform"))
							{
								using (RegistryKey modKey = dirSegKey.OpenSubKey(@"Storage"))
								{
									regKey = modKey.OpenSubKey(@"Medias");
								}
							}
						}
					}
				}
			}

			return regKey;
		}

		/// <summary>
		/// Takes a qualified type name and removes any public key information that may be present.
		/// </summary>
		/// <param name="aQualifiedTypeName">The qualified type name to convert.</param>
		/// <returns>
		/// The qualified type name without any public key information.
		/// </returns>
		string ConvertedQualifiedTypeName(string aQualifiedTypeName)
		{
			char[] splitChars = new char[]{','};
			
			string[] qualifiedNameSnippets = aQualifiedTypeName.Split(splitChars);

			string newQualifiedTypeName = "";

			// Drops every comma-separated part that starts with " PublicKey" and keeps the rest in
			// order. For example "A.B, Asm, PublicKeyToken=x" becomes "A.B, Asm".
			for (int iSnippet = 0, numSnippets = qualifiedNameSnippets.Length;
				iSnippet < numSnippets; iSnippet++)
			{
				// Ignore any PublicKey information.
				if (!qualifiedNameSnippets[iSnippet].StartsWith(" PublicKey"))
				{
					// Add a comma if necessary.
					if (newQualifiedTypeName.Length == 0)
					{
						newQualifiedTypeName = qualifiedNameSnippets[iSnippet];
					}
					else
					{
						newQualifiedTypeName += ("," + qualifiedNameSnippets[iSnippet]);
					}
				}
			}

			return newQualifiedTypeName;
		}

		/// <summary>
		/// Creates a media instance.
		/// </summary>
		/// <param name="name">The name of the media to create.</param>
		/// <param name="qualifiedTypeName">The qualified type name.</param>
		/// <returns>
		/// An instance of IStorageMedia.
		/// </returns>
		IStorageMedia CreateMedia(string name, string qualifiedTypeName)
		{
			// Get type.
			Type mediaType = null;
			mediaType = BKType.GetType(qualifiedTypeName);

			if (mediaType == null)
			{
				// GetType returned null, so the type could not be resolved from this name.
				throw new InvalidOperationException(
					"Could not get reference to type: '" + qualifiedTypeName);
			}

			IStorageMedia media = null;

			try
			{
				media = (IStorageMedia) Activator.CreateInstance(
					mediaType);
				
			}
			catch (Exception e)
			{
				// The instance is created through the parameterless constructor. A type that does
				// not implement IStorageMedia fails the cast and is reported here too.
				throw new InvalidOperationException(
					"Could not create an instance of type: '" + mediaType.ToString() + "'", e);
			}

			// Set the name.
			media.Name = name;
			return media;
		}
		#endregion

		#region IStorageManager Members

		/// <summary>
		/// Gets a media based on the name.
		/// </summary>
		/// <param name="name">
		/// The name of the media to get.
		/// </param>
		/// <returns>
		/// An instance of <see cref="PRIROLOR.Platform.Storage.IStorageMedia"/>; an exception is thrown if
		/// the name was not found.
		/// </returns>
		public IStorageMedia GetMedia(string name)
		{
			try
			{
				// Get key.
				using (RegistryKey medKey = GetMediasKey(false))
				{
					// Get the type name for the media.
					string type = (string) medKey.GetValue(name);

					if (type != null)
					{
						return CreateMedia(name, type);
					}
				}
			}
			catch (Exception)
			{
				// Any failure to read the registry or create the instance is reported as an
				// unknown name, so the original error is not passed on.
				throw new ArgumentOutOfRangeException("name", name, "Unknown media name");
			}
			
			// Reached when the name has no value under the key, so a missing entry and a failed
			// lookup give the same exception.
			throw new ArgumentOutOfRangeException("name", name, "Unknown media name");
		}

		/// <summary>
		/// Registers a new media.
		/// </summary>
		/// <param name="name">
		/// The name of the media.  This must not conflict with any existing medias.
		/// </param>
		/// <param name="qualifiedTypeName">
		/// The qualified type name of the type implementing the media.
		/// 
		/// The type must implement <see cref="PRIROLOR.Platform.Storage.IStorageMedia"/>.
		/// </param>
		public void RegisterMedia(string name, string qualifiedTypeName)
		{
			// Get key.
			using (RegistryKey medKey = GetMediasKey(true))
			{
				// SetValue overwrites an existing value of the same name, so a second registration
				// silently replaces the earlier type.
				medKey.SetValue(name, qualifiedTypeName);
			}
		}

		/// <summary>
		/// Removes an existing media.
		/// </summary>
		/// <param name="name">
		/// The name of the media to remove. 
		/// </param>
		public void UnregisterMedia(string name)
		{
			// Get key.
			using (RegistryKey medKey = GetMediasKey(true))
			{
				try
				{
					// DeleteValue throws ArgumentException when the value does not exist, so
					// removing an unknown name has no effect.
					medKey.DeleteValue(name);
				}
				catch (ArgumentException)
				{
					// No key found so nothing to delete.
					return;
				}
			}
		}

		/// <summary>
		/// Gets the collection of all available medias.
		/// </summary>
		public IStorageMediaCollection Medias
		{
			get
			{
				MediaCollection mediaCollection =
					new MediaCollection();

			try
			{
				// Get key.
				using (RegistryKey medKey = GetMediasKey(false))
				{
					// Loop through the names.
					foreach (string medName in medKey.GetValueNames())
					{
						try
						{
							// If the value is not a string, this cast throws. That entry is
							// skipped and the loop goes on with the next name.
							string type = (string) medKey.GetValue(medName);

							IStorageMedia media = CreateMedia(medName, type);

							mediaCollection.Add(media);
						}
						catch (Exception)
						{
							// An entry that cannot be made is left out of the collection.
						}
					}
				}
			}
			catch (Exception)
			{
				// A missing key is not raised. The caller gets an empty collection.
				return mediaCollection;
			}
			return mediaCollection;
			}
		}


		#endregion
	}
}
