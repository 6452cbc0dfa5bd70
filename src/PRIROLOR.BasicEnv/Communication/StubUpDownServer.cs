/*
 * Server-side counterpart of ProxyUpDownServer. It registers itself with RemotingAdmin under an
 * object name. When a call arrives, it decodes the arguments from the request buffer, calls the
 * wrapped IUpDownServer and encodes the single result into a new answer buffer. Each case restarts
 * its read offset at zero and must read the values in exactly the order the proxy wrote them. A
 * method string with no matching case leaves the answer null with length 0.
 */
namespace PRIROLOR.BasicEnv.Communication
{
	using System;
	using PRIROLOR.Platform.Communication;

	public class StubUpDownServer : IRemotingStub
	{
		private RemotingAdmin					remotingAdmin;
		private IUpDownServer					obj;
		private string							objectName;
	
		/// <summary>
		/// Registration happens in the constructor, so creating the stub is enough to make obj
		/// callable remotely under objectName.
		/// </summary>
		public StubUpDownServer(IUpDownServer obj, string objectName)
		{
			if(obj == null)
				throw new ArgumentNullException("obj", "Object must not be null");
			if(objectName == null)
				throw new ArgumentNullException("objectName", "Object name must not be null");
			if(objectName.Length == 0)
				throw new ArgumentException("Object name must not be empty", "objectName");

			remotingAdmin = RemotingAdmin.TheAdmin;
			remotingAdmin.RegisterStub(objectName, this);

			this.obj        = obj;
			this.objectName = objectName;
		}

		/// <summary>
		/// On return, answerBufferLength is the number of bytes the formatter wrote, which is how
		/// much of answerBuffer holds the reply, not its 128-byte capacity.
		/// </summary>
		public virtual void Invoke(string methodName, byte[] argBuffer, IFormatter formatter, ref byte[] answerBuffer, ref int answerBufferLength)
		{
			// These are reset first so that an unknown method name yields no reply data.
			answerBuffer = null;
			answerBufferLength = 0;
			switch(methodName)
			{
				case "CanSynchronize":
				{
					bool canSync;

					canSync=obj.CanSynchronize();

					// Every answer starts in a new 128-byte buffer that the formatter fills from
					// offset 0, advancing answerBufferLength as it writes.
					answerBuffer	= new byte [128];
					formatter.WriteBool(canSync, ref answerBuffer, ref answerBufferLength);
					break;
				}
				case "DeleteFile____St":
				{
					int			argBufferLength1=0;
					string		filename;
					bool		result;
					
					filename		=	formatter.ReadString(argBuffer, ref argBufferLength1);
					result			=	obj.DeleteFile(filename);
					answerBuffer	=	new byte [128];
					formatter.WriteBool(result, ref answerBuffer, ref answerBufferLength);
					break;
				}
				case "GetLocalUsersRoot":
				{
					string result;

					result=obj.GetLocalUsersRoot();
					answerBuffer	= new byte [128];
					formatter.WriteString(result, ref answerBuffer, ref answerBufferLength);
					break;
				}
				case "GetTempDir":
				{
					string result;

					result=obj.GetTempDir();
					answerBuffer	= new byte [128];
					formatter.WriteString(result, ref answerBuffer, ref answerBufferLength);
					break;
				}
				case "SetLastWriteTime____StLo":
				{
					int			argBufferLength1=0;
					string		filename;
					long		lastWriteTime;
					bool		result;
					
					filename		=	formatter.ReadString(argBuffer, ref argBufferLength1);
					lastWriteTime	=	formatter.ReadLong(argBuffer, ref argBufferLength1);

					result			=	obj.SetLastWriteTime(filename, lastWriteTime);
					answerBuffer	=	new byte [128];
					formatter.WriteBool(result, ref answerBuffer, ref answerBufferLength);
					break;
				}
				// Uses the generic Read and Write overloads, mirroring ProxyUpDownServer.SeekFile;
				// moving one side to the typed calls needs the same change on the other side.
				case "SeekFile____Lo":
				{
					int			argBufferLength1=0;
					long		count;
					bool		result;
					
					formatter.Read(argBuffer, ref argBufferLength1, out count);
					result			=	obj.SeekFile(count);
					answerBuffer	=	new byte [128];
					formatter.Write(result, ref answerBuffer, ref answerBufferLength);
					break;
				}
				// Three values are read for this string: two strings, then the bool filesOnly,
				// matching the proxy's write order.
				case "ListDir____StSt":
				{
					int			argBufferLength1=0;
					string		user;
					string		resultFilename;
					long		result;
					bool		filesOnly;
					
					user			=	formatter.ReadString(argBuffer, ref argBufferLength1);
					resultFilename	=	formatter.ReadString(argBuffer,ref argBufferLength1);
					filesOnly		=	formatter.ReadBool(argBuffer, ref argBufferLength1);
					result			=	obj.ListDir(user, resultFilename, filesOnly);
					answerBuffer	=	new byte [128];
					formatter.WriteLong(result, ref answerBuffer, ref answerBufferLength);
					break;
				}
				// dataCount is passed through unchanged, so -1 still means the whole file when it
				// reaches UpDownServer.
				case "ReadDataFromFileAtOnce____StIn":
				{
					int			argBufferLength1=0;
					string		filename;
					int			dataCount;
					byte[]		result;
					
					filename		=	formatter.ReadString(argBuffer, ref argBufferLength1);
					dataCount		=	formatter.ReadInt(argBuffer, ref argBufferLength1);
					result			=	obj.ReadDataFromFileAtOnce(filename, dataCount);
					answerBuffer	=	new byte [128];
					formatter.WriteByteArray(result, ref answerBuffer, ref answerBufferLength);
					break;
				}
				case "WriteDataToFileAtOnce____StBya":
				{
					int			argBufferLength1=0;
					string		filename;
					byte[]		data;
					bool		result;
					
					filename		=	formatter.ReadString(argBuffer, ref argBufferLength1);
					data			=	formatter.ReadByteArray(argBuffer, ref argBufferLength1);
					result			=	obj.WriteDataToFileAtOnce(filename, data);
					answerBuffer	=	new byte [128];
					formatter.WriteBool(result, ref answerBuffer, ref answerBufferLength);
					break;
				}
				case "ReadFile____In":
				{
					int			argBufferLength1=0;
					int			getcount;
					byte[]		result;
					
					getcount		=	formatter.ReadInt(argBuffer, ref argBufferLength1);

					result			=	obj.ReadFile(getcount); // Rueckgabe von .net-Server an Client übergeben
					answerBuffer	=	new byte [128];

					// When no file is open, UpDownServer returns two zero bytes, and that array is
					// encoded here as is.
					formatter.WriteByteArray(result, ref answerBuffer, ref answerBufferLength);
					break;
				}
				case "WriteFile____ByaIn":
				{
					int			argBufferLength1=0;
					int			dataCount;
					bool		result;
					byte[]		receiveafield;
					
					// The array is read before the count, matching the proxy's WriteByteArray then
					// WriteInt order.
					receiveafield	=	formatter.ReadByteArray(argBuffer, ref argBufferLength1);
					dataCount		=	formatter.ReadInt(argBuffer, ref argBufferLength1);
					result			=	obj.WriteFile(receiveafield, dataCount);
					answerBuffer	=	new byte [128];
					formatter.WriteBool(result, ref answerBuffer, ref answerBufferLength);
					break;
				}
				case "CloseFile":
				{
					bool		result;
					
					result			=	obj.CloseFile();
					answerBuffer	=	new byte [128];
					formatter.WriteBool(result, ref answerBuffer, ref answerBufferLength);
					break;
				}
				case "OpenFile____StBo":
				{
					int			argBufferLength1=0;
					string		filename;
					bool		write;
					bool		result;
					
					// The filename comes before the write flag, in the same order the proxy
					// encodes them.
					filename		=	formatter.ReadString(argBuffer, ref argBufferLength1);
					write			=	formatter.ReadBool(argBuffer, ref argBufferLength1);
					result			=	obj.OpenFile(filename, write);
					answerBuffer	=	new byte [128];
					formatter.WriteBool(result, ref answerBuffer, ref answerBufferLength);
					break;
				}
			} //end of switch
		}

		/// <summary>
		/// The name this stub was registered under.
		/// </summary>
		public virtual string ObjectName
		{
			get{return this.objectName;}
		}

		/// <summary>
		/// The wrapped server exactly as passed to the constructor.
		/// </summary>
		public virtual object Object
		{
			get{return this.obj;}
		}
	
	}
}
