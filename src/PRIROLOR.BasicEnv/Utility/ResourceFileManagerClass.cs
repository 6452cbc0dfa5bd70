/*
 * Keeps a text file of resource lines for one host serial number, plus an in-memory list of the
 * entries parsed from it. Each line is a set of space-separated KEY:"value" fields, and a line
 * counts only when the native VLL function returns 1 for it. Public methods lock the instance,
 * change the file by appending or by rewriting it through a temp file, and then call
 * LoadResourceFile, so the list follows the file after each change. Entries with dates are judged
 * against the current UTC time, a 14-month horizon and lastAccessTime, which GetLastAccessDate
 * keeps in a timestamp file beside the resource file. ValidResource answers lookups by application
 * and minimum version and follows REQUIRES links.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Globalization;

namespace PRIROLOR.BasicEnv.Utility
{
	public class ResourceFileManagerClass : IDisposable
	{
		/// <summary>
		/// Set by Dispose(true), so later Dispose calls do nothing.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Field keys; the value follows the key and ends at a closing quote, e.g. APP:"X".
		/// </summary>
		private const string	cAppString		= "APP:\"";
		private const string	cVerString		= "VER:\"";
		private const string	cHostString		= "HOST:\"";
		private const string	cExpireString	= "EXPIRE:\"";
		private const string	cRequirement	= "REQUIRES:\"";
		private const string	cSignatureString= "SIGN:\"";
		/// <summary>
		/// An EXPIRE value containing PERMANENT skips all date checks; MOVED is searched for inside
		/// the application name.
		/// </summary>
		private const string	cPermanent		= "PERMANENT";
		private const string	cMoved			= "MOVED";
		/// <summary>
		/// Stored in the same directory as the resource file.
		/// </summary>
		private const string	cTimeStampFilename	= "timestamp.tim";
		/// <summary>
		/// An APP value equal to this marks a deletion command, which is not written to the file.
		/// </summary>
		private const string	cDeletionCmd		= "DELETE";

		/// <summary>
		/// The value of VLL that accepts a line.
		/// </summary>
		private const int	cSuccess		= 1;
		private const int	cFailure		= 0;

		private string	filename;
		/// <summary>
		/// Leading zeros are removed in the constructor, and the result is compared exactly against
		/// HOST values.
		/// </summary>
		private string	serialNo;
		private int		defaultVersion;
		private	ArrayList resourceList = new ArrayList();	// Contains ResourceInfo
		/// <summary>
		/// Set only by Refresh. Until then it is DateTime.MinValue, so no expiry date can fall
		/// before it.
		/// </summary>
		private DateTime lastAccessTime;
		/// <summary>
		/// Set by LoadResourceFile when a line is rejected or out of its date window; the
		/// constructor uses it to run CleanUp.
		/// </summary>
		private bool invalidLicensesFound;

		public ResourceFileManagerClass(string resourceFile, string serialNo, int version)
		{
			filename = resourceFile;
			defaultVersion = version;
			// For example, "00123" becomes "123", and "000" becomes an empty string.
			while ( serialNo.Length > 0 && serialNo[0]=='0' )
				serialNo = serialNo.Remove(0, 1);
			this.serialNo = serialNo;

			if ( resourceFile == null || resourceFile.CompareTo("")==0 )
				throw new ArgumentException();

			// The first load runs before any Refresh, so only the UtcNow and 14-month bounds apply
			// to dates here.
			LoadResourceFile(false);
			if ( invalidLicensesFound )
			{
				// Cleared before CleanUp, whose reload can set it again.
				invalidLicensesFound = false;
				CleanUp();
			}
		}

		/// <summary>
		/// Uses version 1 as the default version.
		/// </summary>
		public ResourceFileManagerClass(string resourceFile, string serialNo) : this(resourceFile, serialNo, 1)
		{
		}

		public bool AddResource(string resourceString)
		{
			// Empty input is rejected without taking the lock.
			if ( resourceString == null || resourceString == "" )
				return false;

			lock(this)
				return AddResource(resourceString, false);
		}

		//
		// Removes all resources by the name "app" and the with version "version"
		//
		// Returns true if success or false if failed
		//
		public bool RemoveResource(string app, int version)
		{
			return RemoveResource(app, version, false);
		}


		/// <summary>
		/// Rewrites the file into a temp file, leaving out lines that hold APP:"app" followed later
		/// by VER:"version". For example, app "ABC" with version 2 drops APP:"ABC" … VER:"2", but
		/// keeps APP:"ABCD" and VER:"2,5", because the closing quote is part of the match. When the
		/// flag is set, lines for APP:"appMOVED" are dropped the same way.
		/// </summary>
		public bool RemoveResource(string app, int version, bool alllowDeletionOfMoved)
		{
			string		fileTemp, version1;
			StreamReader srIn = null;
			StreamWriter swOut = null;
			int			found;
			string		line;

			lock(this)
			{
			try
			{
				fileTemp = Path.GetTempFileName();
				srIn = new StreamReader(filename);
				swOut = new StreamWriter(fileTemp, false);

				if ( srIn == null || swOut == null )
					return false;

				while (srIn.Peek() >-1)
				{
					line=srIn.ReadLine();
					version1 = cAppString + app + "\"";

					found = line.IndexOf(version1);
					if ( found > -1 )
					{
						version1 = cVerString + version.ToString() + "\"";
						found=line.IndexOf(version1, found+1);
						if ( found > -1 )
							continue;
					}
					if ( alllowDeletionOfMoved )
					{
						version1 = cAppString + app + "MOVED\"";

						found = line.IndexOf(version1);
						if ( found > -1 )
						{
							version1 = cVerString + version.ToString() + "\"";
							found=line.IndexOf(version1, found+1);
							if ( found > -1 )
								continue;
						}
					}
					swOut.WriteLine(line);
				}
				// Both streams must be closed before File.Copy overwrites the file that srIn has
				// open.
				srIn.Close();
				srIn = null;
				swOut.Close();
				swOut = null;

				// Replace resource file with update version (with app removed)
				File.Copy(fileTemp, filename, true);

				// Reload sesource list
				LoadResourceFile(false);
				return true;
			}
			catch
			{
			}

			}
			// Reload sesource list
			LoadResourceFile(false);
			return false;
		}

		//
		// Returns a ResourceInfo struct used to hold various resource information.
		// See definition
		//
		// Throws ArgumentOutOfRangeException if index parameter is less then zero or
		// greater then the number of resources -1
		//
		public ResourceInfo this[int index]
		{
			// The entry is unboxed from the ArrayList, so the caller gets a copy of it. After
			// Dispose the list is null and this throws.
			get
			{
				int	resourceCount;
				ResourceInfo resource;

				lock(this)
				{
				if ( resourceList == null )
					throw new NullReferenceException();

				resourceCount = resourceList.Count;
				if ( index >= resourceCount || index < 0 )
					throw new ArgumentOutOfRangeException();

				resource = (ResourceInfo) resourceList[index];
				}
				return resource;
			}
		}

		/// <summary>
		/// Accepts both permanent and dated entries.
		/// </summary>
		public bool ValidResource(string app, int version, out ResourceInfo resourceInfo)
		{
			lock(this)
				return ValidResource(app, version, false, out resourceInfo);
		}


		public void Refresh()
		{
			lock(this)
			{
				// Reads the timestamp first, so the reload rejects entries that expire before the
				// last recorded access.
				lastAccessTime = GetLastAccessDate();
				LoadResourceFile(false);
			}
		}

		//
		// Returns the resource count
		//
		public int Count
		{
			// Returns 0 after Dispose.
			get
			{
				int count;
				lock(this)
				{
				if ( resourceList == null )
					count = 0;
				else
					count = resourceList.Count;
				}
				return count;
			}
		}

		//
		// CleanUp will remove expire licences which was not removed when the application
		// which expired was compiled with an out of date resourcefilemanagerclass
		//
		public void CleanUp()
		{
			// Keeps only lines that pass VLL, have at least four fields, have no HOST or a HOST
			// equal to serialNo, and have an EXPIRE that is PERMANENT, missing, or inside the
			// window. The file is then replaced and the list reloaded. Any exception leaves the
			// file as it was.
			string fileTemp;
			StreamReader srIn = null;
			StreamWriter swOut = null;
			string line="";

			try
			{
				fileTemp = Path.GetTempFileName();
				srIn = new StreamReader(filename);
				swOut = new StreamWriter(fileTemp, false);

				if ( srIn == null || swOut == null )
					return;

				while (srIn.Peek() >-1)
				{
					line = srIn.ReadLine();
			
					// Validate line
					if ( VLL(line) == cSuccess)
					{
						bool valid = true;
						string[] tempValue = line.Split(new Char [] {' '});
						if ( tempValue!=null && tempValue.Length >= 4 )
						{
							string value;

							int fields = tempValue.Length;

							for ( int i=0; i<fields; i++ )
							{
								value = tempValue[i];
								int ptr = value.IndexOf(cHostString);
								if ( ptr > -1 )
								{
									string hostVal;
									hostVal = value.Remove(0, ptr+cHostString.Length);
									hostVal = hostVal.Replace("\"", "");

									if ( hostVal.CompareTo(serialNo) != 0 )
									{
										valid = false; 
										break;
									}
									continue;
								}

								ptr = value.IndexOf(cExpireString);
								if ( ptr > -1 )
								{
									string expireVal;
									expireVal = value.Remove(0, ptr+cExpireString.Length);
									expireVal = expireVal.Replace("\"", "");

									// If license does not have PERMANENT specified do a test regarding expiry date
									// else it can run forever.
									if ( expireVal.IndexOf(cPermanent) <= -1)
									{
										CultureInfo culture = CultureInfo.CreateSpecificCulture("da-DK");
										// Dates are parsed with the da-DK culture, the same
										// culture used to write the timestamp file.
										DateTime expiryDate =  DateTime.Parse(expireVal, culture);
										DateTime now = DateTime.UtcNow;
										DateTime future = now.AddMonths(14);
										// A date is rejected when it is already past, earlier than
										// the last recorded access, or 14 months or more ahead.
										if (expiryDate < now || expiryDate < lastAccessTime || expiryDate >= future)
										{
											valid = false; 
											break;
										}
									}
								}
							}
							if ( valid )
								swOut.WriteLine(line);
						}
					}
				}
				// Replace resource file with update version (with app removed)
				srIn.Close();
				swOut.Close();
				File.Copy(fileTemp, filename, true);

				// Reload resource list
				LoadResourceFile(false);
			}
			catch
			{
			}
		}


		/// <summary>
		/// Rebuilds resourceList from the file, creating an empty file and its directory when the
		/// file is missing. Returns false on any exception; the list then holds only the lines
		/// parsed before the failure.
		/// </summary>
		private bool LoadResourceFile(bool recursive)
		{
			string		line, fileTemp;
			StreamWriter swOut;
			StreamReader srIn = null;
			string[]	tempValue, tempVersion;
			ResourceInfo tempRess;
			bool		valid;
			int			fields;

			try
			{
				if ( resourceList == null )
					resourceList = new ArrayList();
				else
					resourceList.Clear();

				if ( File.Exists(filename)==false )
				{
					fileTemp = Path.GetDirectoryName(filename);
					if ( fileTemp!=null && fileTemp!="" && !Directory.Exists(fileTemp) )
					{
						try{Directory.CreateDirectory(fileTemp);}catch{}
					}
					swOut = new StreamWriter(filename, false);
					swOut.Close();
					swOut = null;
				}

				srIn = new StreamReader(filename);
				while ( srIn.Peek() >0 )
				{
					line=srIn.ReadLine();

					// Validate line
					if ( VLL(line) == cSuccess)
					{
						tempValue = line.Split(new Char [] {' '});
						if ( tempValue!=null && tempValue.Length >= 4 )
						{
							string tempea;
							int tempptr;

							fields = tempValue.Length;

							// Reset for each line. Without an EXPIRE field, an entry stays Valid,
							// non-permanent and dated at the current time.
							tempRess.Application="";
							tempRess.Version=0;
							tempRess.Host="";
							tempRess.Permanent=false;
							tempRess.ExpiryDate=DateTime.UtcNow;
							tempRess.State=ResourceType.Valid;
							tempRess.Requirement="";

							valid = true;

							// Each field is tested against APP, VER, HOST, EXPIRE and REQUIRES in
							// that order. A match moves on to the next field, except EXPIRE, which
							// falls through to the REQUIRES test. The order of fields matters: a
							// later REQUIRES overwrites the state set by EXPIRE.
							for ( int i=0; i<fields; i++ )
							{
								tempea = tempValue[i];
								tempptr = tempea.IndexOf(cAppString);
								if ( tempptr > -1 )
								{
									tempea = tempea.Remove(0, tempptr+cAppString.Length);
									tempea = tempea.Replace("\"", "");
									tempRess.Application = tempea;
									continue;
								}

								tempptr = tempea.IndexOf(cVerString);
								if ( tempptr > -1 )
								{
									tempea = tempea.Remove(0, tempptr+cVerString.Length);
									tempea = tempea.Replace("\"", "");

									try
									{
										// Only the part before the first comma is used, so "3,1"
										// gives 3. A value that is not a number rejects the whole
										// line.
										tempVersion = tempea.Split(new Char [] {','});
										tempea = tempVersion[0];
										tempRess.Version = Convert.ToInt32(tempea, 10);
										continue;
									}
									catch
									{
										valid = false;
										break;
									}
								}

								tempptr = tempea.IndexOf(cHostString);
								if ( tempptr > -1 )
								{
									tempea = tempea.Remove(0, tempptr+cHostString.Length);
									tempea = tempea.Replace("\"", "");
									tempRess.Host = tempea;

									// A host mismatch keeps the line out of the list.
									if ( tempea.CompareTo(serialNo) != 0 )
									{
										tempRess.State = ResourceType.Invalid;
										valid = false; 
									}
									continue;
								}

								tempptr = tempea.IndexOf(cExpireString);
								if ( tempptr > -1 )
								{
									tempea = tempea.Remove(0, tempptr+cExpireString.Length);
									tempea = tempea.Replace("\"", "");

									// A REQUIRES field seen earlier keeps its Requires state;
									// otherwise the entry becomes Valid.
									if ( tempea.IndexOf(cPermanent) > -1)
									{
										tempRess.Permanent = true;
										tempRess.ExpiryDate = DateTime.UtcNow;

										// Preserve requires resource type S.
										if ( tempRess.State != ResourceType.Requires )
											tempRess.State = ResourceType.Valid;
									}
									else
									{
										CultureInfo culture = CultureInfo.CreateSpecificCulture("da-DK");
										tempRess.ExpiryDate =  DateTime.Parse(tempea, culture);
										tempRess.Permanent = false;
										tempRess.State  = ResourceType.Expires;

										DateTime now = DateTime.UtcNow;
										DateTime future = now.AddMonths(14);

										// An out-of-window entry is still added, marked Invalid;
										// ValidResource skips it, and the flag lets CleanUp remove
										// it.
										if (tempRess.ExpiryDate < now || tempRess.ExpiryDate < lastAccessTime || tempRess.ExpiryDate >= future)
										{
											tempRess.State = ResourceType.Invalid;
											invalidLicensesFound = true;
										}
									}
								}

								tempptr = tempea.IndexOf(cRequirement);
								if ( tempptr > -1 )
								{
									tempea = tempea.Remove(0, tempptr+cRequirement.Length);
									tempea = tempea.Replace("\"", "");

									tempRess.Requirement = tempea;
									tempRess.State = ResourceType.Requires;
									continue;
								}
							}
						
							// A name such as "ABCMOVED" becomes "ABC" and is marked Moved, unless
							// it is already Invalid.
							tempptr = tempRess.Application.IndexOf(cMoved);
							if ( tempptr > -1)
							{
								tempRess.Application = tempRess.Application.Substring(0, tempptr);
								if ( tempRess.State != ResourceType.Invalid )
									tempRess.State = ResourceType.Moved;
							}

							if ( valid )
								resourceList.Add((ResourceInfo)tempRess);
							else
								// Set flag for being able to remove improper licences which might have been left
								// by older versions
								invalidLicensesFound=true;
						}
					}
				}
				srIn.Close();
				srIn = null;
			}
			catch
			{
				if ( srIn != null )
				{
					srIn.Close();
					srIn = null;
				}

				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns the later of the stored timestamp and the current UTC time. When the current
		/// time is later, or the stored value is missing or unreadable, the file is rewritten with
		/// the current time. A stored time ahead of the clock is returned unchanged, so the
		/// recorded time never moves backward.
		/// </summary>
		private DateTime GetLastAccessDate()
		{
			if ( filename == null || filename.CompareTo("") == 0 )
				throw new ArgumentNullException();

			string dir = Path.GetDirectoryName(filename);
			string tsfile = Path.Combine(dir, cTimeStampFilename);
			DateTime now = DateTime.UtcNow;
			DateTime utNow = now;
			CultureInfo culture;
			string strTime;

			culture = CultureInfo.CreateSpecificCulture("da-DK");
			strTime = now.ToString(culture);

			if ( dir!=null && dir!="" && !Directory.Exists(dir) )
			{
				try
				{
					Directory.CreateDirectory(dir);
				}
				catch
				{
				}
			}

			if ( File.Exists(tsfile) == false )
			{
				// No timestamp file exists - so try to make it
				try
				{
					StreamWriter sw = new StreamWriter(tsfile, false);
					sw.WriteLine(strTime);
					sw.Close();
					sw = null;
				}
				catch
				{
					// If the timestamp file cannot be created, the current time is used.
					return now;
				}
			}
			else
			{
				try
				{
					StreamReader sr;
					bool loadFailed;
					StreamWriter sw;
					sr = new StreamReader(tsfile);
					loadFailed = false;
					if ( sr != null )
					{
						strTime = sr.ReadLine();
						sr.Close();
						sr = null;
					}
					else
						loadFailed = true;

					if ( strTime == null || strTime == "" || loadFailed == true)
					{
						strTime = now.ToString(culture);
						sw = new StreamWriter(tsfile, false);
						sw.WriteLine(strTime);
						sw.Close();
						sw = null;
					}
					else
					{
						try
						{
							now = DateTime.Parse(strTime, culture);
							if ( now > utNow )
								return now;
						}
						catch
						{
						}
					}
					now = utNow;
					strTime = now.ToString(culture);

					sw = new StreamWriter(tsfile, false);
					sw.WriteLine(strTime);
					sw.Close();
					sw = null;
				}
				catch
				{
				}
			}

			return now;
		}


		/// <summary>
		/// Lines that fail VLL are refused. Deletion commands only trigger a reload. Any other line
		/// is appended to the file, which is created if missing, and the list is then reloaded.
		/// Write errors return false.
		/// </summary>
		private bool	AddResource(string resourceString, bool recursive)
		{
			try
			{
				if (VLL(resourceString) != cSuccess)
					return false;

				// Check if the resource is a deletion command.
				// returns true if the resources was a deletion resource else false.
				if ((DeletionCommand(resourceString) == true))
				{
					return LoadResourceFile(recursive);
				}

				if ( File.Exists(filename) )
				{
					// Dynamically append resources to current resource file
					FileInfo fi = new FileInfo(filename);
					// Resets attributes such as read-only so the append can open the file.
					fi.Attributes = FileAttributes.Normal;							
					fi = null;

					StreamWriter wr = new StreamWriter(filename, true);
					wr.WriteLine(resourceString);
					wr.Close();
					wr = null;
				}
				else
				{
					string path;

					// If resource file does not exist create it and store resource in there.
					path = Path.GetDirectoryName(filename);
					if ( Directory.Exists(path)==false )
						Directory.CreateDirectory(path);

					StreamWriter wr = new StreamWriter(filename, false);
					wr.WriteLine(resourceString);
					wr.Close();
					wr = null;
				}
			}
			catch
			{
				return false;
			}

			return LoadResourceFile(recursive);
		}


		/// <summary>
		/// Returns true for any line whose APP value is DELETE; the timestamp file is deleted only
		/// when HOST equals serialNo and EXPIRE is a date from now up to 13 months ahead. Each
		/// field it reads needs a space somewhere after it. Otherwise Substring gets -1 and throws,
		/// and AddResource returns false.
		/// </summary>
		private bool DeletionCommand(string cmd)
		{
			int	ptr;
			string	temp="";

			// App
			ptr = cmd.IndexOf (cAppString);
			if ( ptr<0 ) return false;
			temp=cmd.Remove(0,ptr+cAppString.Length);	
			temp=temp.Substring(0,temp.IndexOf (" "));	
			temp=temp.Replace("\"","");		
			if ( temp.CompareTo(cDeletionCmd) != 0 )
				return false;

			// Check host name.. Note that * is not valid for deletion commands, so its needs to be parsed for..
			ptr = cmd.IndexOf (cHostString);
			if ( ptr<0 ) return true;
			temp=cmd.Remove(0,ptr+cHostString.Length);				
			temp=temp.Substring(0,temp.IndexOf (" "));				
			temp=temp.Replace("\"","");
			if ( temp.CompareTo(serialNo) != 0 )
			{
				return true;
			}

			// Check expire string...
			ptr = cmd.IndexOf (cExpireString);
			if ( ptr<0 ) return true;
			temp=cmd.Remove(0,ptr+cExpireString.Length);			
			temp=temp.Substring(0,temp.IndexOf (" "));				
			temp=temp.Replace("\"","");

			// See if date is permanent..
			if ( temp.IndexOf(cPermanent) > -1 )
			{
				return true;
			}

			// We have a aute to check. Lets see when it expires..
			CultureInfo culture = CultureInfo.CreateSpecificCulture("da-DK");
			DateTime expire =  DateTime.Parse(temp, culture);

			// See if terminal resource file is expiered
			if ( expire < DateTime.UtcNow )
			{
				return true;
			}

			DateTime now = DateTime.UtcNow;
			now = now.AddMonths(13);
			if (expire >= now)
			{
				return true;
			}

			// With the timestamp removed, the next Refresh writes the current time, so older
			// access times no longer bound expiry dates.
			string dir = Path.GetDirectoryName(filename);
			string tsfile = Path.Combine(dir, cTimeStampFilename);

			try
			{
				// Remove the timestamp file..
				if ( File.Exists(tsfile) == true )
					File.Delete(tsfile);
			}
			catch(Exception e)
			{
				string msg = "DeletionCmd -> Failed with " + e.Message + "\r\n";
			}

			return true;
		}


		/// <summary>
		/// Returns the first entry, in file order, whose first six name characters equal
		/// application and whose version is at least the one requested. Permanent entries are
		/// always usable; dated entries are usable only when permanentRequired is false and they
		/// fall inside the window. Invalid entries are skipped.
		/// </summary>
		private bool ValidResource(string application, int version, bool permanentRequired, out ResourceInfo resourceInfo)
		{
			resourceInfo = default(ResourceInfo);
			if ( application == null || application.CompareTo("") == 0 )
				return false;

			if ( version < 0 )
				return false;

			if ( resourceList == null || resourceList.Count == 0 )
				return false;

            int		count = resourceList.Count;
			DateTime now = DateTime.UtcNow;

			DateTime future = now.AddMonths(14);

			for ( int i=0; i<count; i++ )
			{
				ResourceInfo	temp = (ResourceInfo) resourceList[i];

				if (application.CompareTo(temp.Application.Substring(0,6)) == 0)
				{
					if ( version <= temp.Version )
					{
						bool usable = false;
						if (temp.Permanent == true)
						{
							usable = true;
						}
						else if ( !permanentRequired )
						{
							if ( temp.ExpiryDate < now )
							{
								continue;
							}

							if (temp.ExpiryDate < lastAccessTime )
							{
								continue;
							}

							// More than 14 months ahead is unusable, but the search goes on to
							// later entries.
							if (temp.ExpiryDate > future )
							{
								usable = false;
							}
							else
							{
								usable = true;
							}
						}
						
						if (usable == true)
						{
							if ( temp.State != ResourceType.Invalid )
							{
								// A Requires entry is returned in resourceInfo. The result then
								// depends on a permanent entry for the required application
								// existing (version 0), and later entries are not tried.
								if ( temp.State == ResourceType.Requires )
								{
									resourceInfo = temp;

									ResourceInfo	temp1 = default(ResourceInfo);
									if ( ValidResource(temp.Requirement, 0, true, out temp1) == true )
									{
										return true;
									}
									return false;
								}

								resourceInfo = temp;
								return true;
							}
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Native check run on every line before parsing; only a return of cSuccess accepts the
		/// line.
		/// </summary>
		[DllImport("LFFAVU.dll", CharSet=CharSet.Unicode)]
		public static extern int VLL(string line);

		/// <summary>
		/// One parsed resource line, as kept in resourceList.
		/// </summary>
		public struct ResourceInfo
		{
			public string		Application;
			public int			Version;

			// Host specifies the host which this resource was issued for.
			public string		Host;				
			public ResourceType	State;
			public DateTime		ExpiryDate;
			public bool			Permanent;
			public string		Requirement;
		}

		/// <summary>
		/// Invalid entries stay in the list but never satisfy ValidResource.
		/// </summary>
		public enum ResourceType {Invalid, Valid, Expires, Requires, Moved};

		// Dispose(bool) method
		private void Dispose(bool disposing)
		{
			// Test if dispose has already been called
			if(!disposed)
			{
				// Only the managed list is released; afterwards Count returns 0 and the indexer
				// throws.
				if (disposing)
				{
					// Called by application so we may clean up managed objects as well
					disposed = true;

					if( resourceList!=null )
					{
						resourceList.Clear();
						resourceList = null;
					}
				}
			}
		}

		/// <summary>
		/// Safe to call more than once, because disposed guards the cleanup.
		/// </summary>
		public void Dispose()
		{
			// Called by client - same as calling Dispose(true);

			GC.SuppressFinalize(this);

			Dispose(true);
		}
	}
}
