/*
 * Writes a text listing of every file under a folder into a result file, one line per file, made
 * of the full path, the UTC last-write file time and the size, separated by "<*>". All the work
 * happens in the constructor. It opens the result file, walks the folder with the Win32
 * FindFirstFile/FindNextFile calls, recursing into subfolders unless filesOnly is set, and closes
 * the file again. Callers then check Error; the disposal members only close the writer if it is
 * still open.
 */
using PRIROLOR.Platform.Utility.Win32;
using Win32File = PRIROLOR.Platform.Utility.Win32.File;

namespace PRIROLOR.BasicEnv.Communication
{
	using System;
	using System.IO;

	
	public class InfoFileGeneratorClass : IDisposable
	{
		private const int FILE_ATTRIBUTE_DIRECTORY = 0x10;
		private StreamWriter dirFileStream;
		private bool errorFlag = false;
		private bool disposed = false;

		#region IDisposable member

		public void Dispose()
		{
			//
			// Dieses Objekt wird vom Benutzercode selbst freigegeben,
			// der Finalizer darf nicht ausgeführt werden
			//
			GC.SuppressFinalize(this);

			//
			// Die eigentliche Freigabe durchführen
			//
			Dispose(true);
		}

		/// <summary>
		/// Acts only once: a second call finds disposed set and returns. Called from the finalizer,
		/// disposing is false, so the writer is left alone and disposed stays false.
		/// </summary>
		public void Dispose(bool disposing)
		{
			//
			// Bei mehreren Aufrufen nichts machen
			//
			if (!this.disposed)
			{
				if (disposing)
				{
					//
					// Alles freigeben, was dem Objekt gehört
					//

					this.disposed = true;
					if(dirFileStream!=null)
					{
						dirFileStream.Close();
						dirFileStream=null;
					}
				}
			}
		}

		~InfoFileGeneratorClass()
		{
			Dispose(false);
		}
		#endregion
  
		/// <summary>
		/// A missing top-level folder is not an error, because GetFilesInFolder returns true and
		/// the result file is left empty. Any exception, such as an unwritable result path, sets
		/// the error flag and closes the writer.
		/// </summary>
		public InfoFileGeneratorClass(string filename, string folder, bool filesOnly)
		{
			try
			{
				dirFileStream	=	new StreamWriter(filename);
				if(!GetFilesInFolder(folder, true, filesOnly))
					errorFlag = true;
				dirFileStream.Close();
				dirFileStream	=	null;
			}
			catch(Exception )
			{
				errorFlag = true;
				if(dirFileStream!=null)
				{
					dirFileStream.Close();
					dirFileStream	=	null;
				}
			}
		}

		private bool GetFilesInFolder(string folder, bool ignoreMissingFolder, bool filesOnly)
		{
			if(!Directory.Exists(folder))
			{
				if(ignoreMissingFolder)
					return true;
				return false;
			}

			if(folder.EndsWith("\\"))
				folder	=	folder.Remove(folder.Length-1, 1);

			Win32File.WIN32_FIND_DATA			wfd;

			wfd	=	new Win32File.WIN32_FIND_DATA();

			string			info;
			long			dirSize=0;

			IntPtr handle = Win32File.FindFirstFile(folder+"\\*.*", ref wfd);
			
			do
			{
				if(handle==General.INVALID_HANDLE_VALUE)
					return false;
				
				if((wfd.dwFileAttributes & FILE_ATTRIBUTE_DIRECTORY)>0)
				{
					// The "." and ".." entries are skipped so the walk does not loop back on
					// itself. A subfolder must exist, so ignoreMissingFolder is false there, and
					// one failing subfolder stops the whole walk.
					if(!filesOnly && (wfd.cFileName!="." && wfd.cFileName!=".."))
						if(!GetFilesInFolder(folder+"\\"+wfd.cFileName, false, false))
						{
							Win32File.FindClose(handle);
							return false;
						}					
				}
				else
				{
					DateTime lastWriteTime = System.DateTime.FromFileTime((long)wfd.ftLastWriteTime);
					// The two nFileSizeHigh terms cancel each other, so the size is just
					// nFileSizeLow read as unsigned.
					long size	=	(uint)(wfd.nFileSizeHigh*-1+wfd.nFileSizeHigh+wfd.nFileSizeLow); //calculation of fileSize in desktop.net or 64-Bit architecture
					dirSize+=size;
					
					// Example line: folder\a.txt<*>file time<*>4096, where the folder no longer
					// has a trailing backslash.
					info = folder+"\\"+wfd.cFileName+"<*>"+lastWriteTime.ToFileTimeUtc()+"<*>"+size.ToString();
					dirFileStream.WriteLine(info);
				}

			} while(Win32File.FindNextFile(handle, ref wfd)!=0);

			Win32File.FindClose(handle);
			return true;
		}


		public bool Error
		{
			get
			{
				return errorFlag;
			}
		}
	}
}
