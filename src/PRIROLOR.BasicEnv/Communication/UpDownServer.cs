/*
 * Carries out the file operations on the host's disk. It keeps at most one open file, as either a
 * BinaryReader or a BinaryWriter, plus its name. Chunked transfers must therefore run as OpenFile,
 * optional SeekFile, repeated ReadFile or WriteFile, then CloseFile, and the whole-file methods or
 * a new OpenFile close whatever is open. Transfer methods first wait while the model's template
 * reports a measurement in progress. On an I/O exception they log, reopen the file and retry once
 * before giving up.
 */
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.Win32;

namespace PRIROLOR.BasicEnv.Communication
{
	using System;
	using System.IO;
	using System.Threading;
	using PRIROLOR.BasicEnv.Application;

	public class UpDownServer : IUpDownServer
	{
		#region private filds
		/// <summary>
		/// At most one of reader and writer is set at a time; CloseStreams closes and clears both.
		/// </summary>
		private BinaryReader		reader;
		private BinaryWriter		writer;
		private	IModel				model;
		private	string				localRoot="";
		/// <summary>
		/// Kept so that ReadFile and WriteFile can reopen the same file by name after an exception.
		/// </summary>
		private	string				currentFilename="";
		#endregion

		#region constructors, destructor
		/// <summary>
		/// The transfer methods read model.TemplateModel, so they need a model; CanSynchronize
		/// reports whether one was given.
		/// </summary>
		public UpDownServer(string localRootPath, IModel model)
		{
			this.localRoot	=	localRootPath;
			this.model		=	model;
		}

		~UpDownServer()
		{
			CloseStreams();
			localRoot		=	null;	
		}
		#endregion

		#region private methods
		private void CloseStreams()
		{
			if(writer!=null)
			{
				writer.Close();
				writer = null;
			}

			if(reader!=null)
			{
				reader.Close();
				reader = null;
			}
		}
		#endregion

		#region implement public methods
		public bool OpenFile(string filename, bool write)
		{
			if(reader!=null || writer!=null)
				CloseStreams();

			currentFilename	=	filename;

			if(write)
			{
				try
				{
					string		directoryName;

					directoryName	=	Path.GetDirectoryName(filename);
					if(!Directory.Exists(directoryName))
					{
						Directory.CreateDirectory(directoryName);
						// Checked again after CreateDirectory so that a folder that still does not
						// exist ends the call with false before any stream is opened.
						if(! System.IO.Directory.Exists(directoryName))
							return false;
					}

					// FileMode.Create replaces an existing file, and FileShare.None keeps other
					// openers out until CloseFile.
					FileStream fileStream	= new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None);
					writer = new BinaryWriter(fileStream);
				}
				catch(Exception )
				{
					CloseStreams();
					return false;
				}
			}
			else
			{
				try
				{
					FileStream fileStream	= new FileStream(filename, FileMode.Open, FileAccess.Read);
					reader = new BinaryReader(fileStream);
				}
				catch(Exception)
				{
					CloseStreams();
					return false;
				}
			}

			return true;
		}

		public bool CloseFile()
		{
			CloseStreams();
			return true;
		}

		public bool SeekFile(long index)
		{
			if(reader!=null)
			{
				// The index is an absolute position from the start. Seeking works only on a file
				// opened for reading; a writer gives false.
				reader.BaseStream.Seek(index, SeekOrigin.Begin);
				return true;
			}
			else
				return false;

		}

		public byte[] ReadFile(int count)
		{
			if(model.TemplateModel!=null)
			{
				// Polls every 500 ms and blocks the calling thread until the measurement ends,
				// with no timeout.
				while(model.TemplateModel.MeasurementBusy)
				{
					Thread.Sleep(500);
				}
			}

			if(reader == null)
			{
				CloseStreams();
				return (new byte[2]);
			}

			long oldPosition	=	reader.BaseStream.Position;
			try
			{
				// Near the end of the file ReadBytes returns fewer than count bytes, and an empty
				// array once the end is reached.
				return reader.ReadBytes(count);
			}
			catch(Exception ex)
			{
				Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ")+"UpDownServer.ReadFile: Exception: "+ex.Message.ToString()+" - "+currentFilename.ToString()+"\r\n");
		
				try
				{
					if(reader!=null)
					{
						reader.Close();
						reader = null;
					}

					// Reopens by name and seeks back to where the failed read started, so the
					// retry returns the bytes the first attempt was meant to return.
					FileStream fileStream	= new FileStream(currentFilename, FileMode.Open, FileAccess.Read);
					reader = new BinaryReader(fileStream);
					reader.BaseStream.Seek(oldPosition, SeekOrigin.Begin);
					return reader.ReadBytes(count);
				}
				catch(Exception exx)
				{
					Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ")+"UpDownServer.ReadFile: second try: Exception: "+exx.Message.ToString()+"\r\n");
					CloseStreams();
				};
			}
			// Reached only when the retry also failed, and the file is closed by then.
			return null;
		}

		public bool WriteFile(byte[] data, int count)
		{
			if(model.TemplateModel!=null)
			{
				while(model.TemplateModel.MeasurementBusy)
				{
					Thread.Sleep(500);
				}
			}

			if(writer==null)
				return false;

			long oldPosition	=	writer.BaseStream.Position;
			try
			{
				// Writes the whole data array at the current position.
				writer.Write(data);
			}
			catch(Exception ex)
			{
				Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ")+"UpDownServer.WriteFile: Exception: "+ex.Message.ToString()+" - "+currentFilename.ToString()+"\r\n");

				try
				{
					if(writer!=null)
					{
						writer.Close();
						writer = null;
					}

					// FileMode.Open keeps the bytes already written, and seeking to oldPosition
					// overwrites any part of the failed write that reached the file.
					FileStream fileStream	= new FileStream(currentFilename, FileMode.Open, FileAccess.Write, FileShare.None);
					writer = new BinaryWriter(fileStream);
					writer.BaseStream.Seek(oldPosition, SeekOrigin.Begin);
					writer.Write(data);
				}
				catch(Exception exx)
				{
					Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ")+"UpDownServer.WriteFile: second try: Exception: "+exx.Message.ToString()+"\r\n");
					CloseStreams();
					return false;
				}
			}
			return true;
		}

		public bool WriteDataToFileAtOnce(string filename, byte[] data)
		{
			if(model.TemplateModel!=null)
			{
				while(model.TemplateModel.MeasurementBusy)
				{
					Thread.Sleep(500);
				}
			}

			if(writer!=null || reader!=null)
				CloseStreams();

			try
			{
				string		directoryName;

				directoryName	=	Path.GetDirectoryName(filename);
				if(!Directory.Exists(directoryName))
				{
					Directory.CreateDirectory(directoryName);
					if(!System.IO.Directory.Exists(directoryName))
						return false;
				}

				// An existing file is replaced, and the stream is closed right after the write, so
				// nothing stays open afterwards.
				FileStream fileStream	= new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None);
				writer = new BinaryWriter(fileStream);
				writer.Write(data);
				CloseStreams();
			}
			catch(Exception ex)
			{
				Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ")+"UpDownServer.WriteDataToFileAtOnce: Exception: "+ex.Message.ToString()+" - "+filename.ToString()+"\r\n");

				try
				{
					if(writer!=null)
					{
						writer.Close();
						writer = null;
					}

					// The retry recreates the file from scratch, which discards any partial output
					// from the first attempt.
					FileStream fileStream	= new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None);
					writer = new BinaryWriter(fileStream);
					writer.Write(data);
					CloseStreams();
				}
				catch(Exception exx)
				{
					Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ")+"UpDownServer.WriteDataToFileAtOnce: second try: Exception: "+exx.Message.ToString()+"\r\n");
					CloseStreams();
					return false;
				}
			}
			return true;
		}

		public byte[] ReadDataFromFileAtOnce(string filename, int dataCount)
		{
			if(model.TemplateModel!=null)
			{
				while(model.TemplateModel.MeasurementBusy)
				{
					Thread.Sleep(500);
				}
			}

			if(writer!=null || reader!=null)
				CloseStreams();

			try
			{
				if(!File.Exists(filename))
				{
					return null;
				}

				// FileShare.ReadWrite lets the file be read while another writer still has it
				// open.
				FileStream fileStream	= new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				reader = new BinaryReader(fileStream);
				int countOfByte=dataCount;
				// -1 means the whole file, so a 1000-byte file yields 1000 bytes. Any other count
				// reads up to that many bytes from the start.
				if(countOfByte==-1)
					countOfByte=(int)fileStream.Length;
				byte[] retValue = reader.ReadBytes(countOfByte);
				CloseStreams();
				return  retValue;
			}
			catch(Exception ex)
			{
				Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ")+"UpDownServer.ReadDataFromFileAtOnce: Exception: "+ex.Message.ToString()+" - "+filename.ToString()+"\r\n");

				try
				{
					if(reader!=null)
					{
						reader.Close();
						reader = null;
					}

					FileStream fileStream	= new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
					reader = new BinaryReader(fileStream);
					int countOfByte=dataCount;
					if(countOfByte==-1)
						countOfByte=(int)fileStream.Length;
					byte[] retValue = reader.ReadBytes(countOfByte);
					CloseStreams();
					return retValue;
				}
				catch(Exception exx)
				{
					Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ")+"UpDownServer.ReadDataFromFileAtOnce: second try: Exception: "+exx.Message.ToString()+"\r\n");
					CloseStreams();
				};
				return null;
			}
		}

		public long ListDir(string user, string resultFilename, bool filesOnly)
		{
			long info = 0;
			
			try
			{
				// user is taken relative to localRoot, and the listing is written to
				// resultFilename on this host. The return value 0 covers both failure and an empty
				// listing, for example a user folder that does not exist.
				string folderName	=	Path.Combine(localRoot, user);
				InfoFileGeneratorClass infoFile	=	new InfoFileGeneratorClass(resultFilename, folderName, filesOnly);
				
				if(infoFile.Error)
					return info;
				
				FileInfo infoFileInfo	=	new FileInfo(resultFilename);
				if(infoFileInfo!=null)
				{
					info				=	infoFileInfo.Length;
					infoFileInfo		=	null;
				}
			}
			catch(Exception ex)
			{
				Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ")+"UpDownServer.WriteDataToFileAtOnce: Exception: "+ex.Message.ToString()+"\r\n");
			}
			return info;
		}

		public bool SetLastWriteTime(string filename, long lastWriteTime)
		{
			try
			{
				if(!File.Exists(filename))
				{
					return false;
				}
				DateTime	lastWriteTimeInstance;
				// The incoming value is treated as ticks. Adding 1600 years moves tick 0 to the
				// origin of Windows file time, the same scale that InfoFileGeneratorClass writes
				// with ToFileTimeUtc.
				lastWriteTimeInstance = new DateTime(lastWriteTime).AddYears(1600);
				PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.Directory.SetLastWriteTime(filename, lastWriteTimeInstance);
			}
			catch(Exception)
			{
				return false;
			}
			return true;
		}

		public string GetTempDir()
		{
			return Path.GetTempPath();
		}

		public string GetLocalUsersRoot()
		{
			return localRoot;
		}

		public bool DeleteFile(string fileName)
		{
			try
			{
				// A missing file is not an error and still yields true.
				if(File.Exists(fileName))
				{
					File.Delete(fileName);
				}
			}
			catch(Exception)
			{
				return false;
			}
			return true;
		}

		public bool CanSynchronize()
		{
			if(model==null)
				return false;

			return true;
		}
		#endregion
	}
}
