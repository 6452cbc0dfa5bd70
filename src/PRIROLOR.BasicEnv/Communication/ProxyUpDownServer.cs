/*
 * Client-side proxy that forwards each IUpDownServer call to a remote object through
 * RemotingAdmin. Every method follows one pattern. It takes the channel's formatter and writes the
 * arguments in order into a 128-byte buffer with a running length. It sends them under a fixed
 * method string to the named object. It then resets the length to zero and reuses it as the read
 * offset while decoding the single return value from the answer. The method strings and argument
 * order must stay identical to the cases in StubUpDownServer.Invoke, or the far side will not
 * dispatch the call or will misread its arguments.
 */
namespace PRIROLOR.BasicEnv.Communication
{
	using System;
	using PRIROLOR.Platform.Communication;

	public class ProxyUpDownServer : IUpDownServer
	{
		private RemotingAdmin		remotingAdmin;
		private string				channelName;
		private	string				objectName;
		/// <summary>
		/// Null or empty names are rejected up front, since every later call addresses the remote
		/// object by this channel and object pair. The shared RemotingAdmin.TheAdmin instance is
		/// captured once here.
		/// </summary>
		public ProxyUpDownServer(string channelName, string objectName)
		{
			if(channelName == null)
				throw new ArgumentNullException("channelName", "Channel name must not be null");
			if(channelName.Length == 0)
				throw new ArgumentException("Channel name must not be empty", "channelName");
			if(objectName == null)
				throw new ArgumentNullException("objectName", "Object name must not be null");
			if(objectName.Length == 0)
				throw new ArgumentException("Object name must not be empty", "objectName");

			remotingAdmin = RemotingAdmin.TheAdmin;
			this.channelName= channelName;
			this.objectName = objectName;
		}

		/// <summary>
		/// No arguments are sent, so the empty buffer goes out with length 0. The formatter is
		/// needed only to decode the reply, which is why it is fetched after SendCall.
		/// </summary>
		public virtual bool CanSynchronize()
		{
			int					argBufferLength=0;
			byte[]				argBuffer = new byte[128];
			byte[]				answerBuffer;
			bool				result;

			answerBuffer = remotingAdmin.SendCall(
				this.channelName,
				this.objectName,
				"CanSynchronize",
				argBuffer,
				argBufferLength);
			argBufferLength = 0;
			IFormatter				formatter;
			formatter = remotingAdmin.GetFormatter(this.channelName);
			// Reading starts at offset 0 of the answer, matching the single WriteBool that the
			// stub places in a fresh buffer.
			result=Convert.ToBoolean(formatter.ReadBool(answerBuffer, ref argBufferLength));
			return result;
		}

		/// <summary>
		/// When UpDownServer is on the far side, a missing file also gives true, so true does not
		/// prove that a file was removed.
		/// </summary>
		public virtual bool DeleteFile(string filename)
		{
			int					argBufferLength=0;
			byte[]				argBuffer = new byte[128];
			byte[]				answerBuffer;
			bool				result;
			IFormatter			formatter;
			
			formatter		=	remotingAdmin.GetFormatter(this.channelName);
			formatter.WriteString(filename, ref argBuffer, ref  argBufferLength);
			answerBuffer	=	remotingAdmin.SendCall(
				this.channelName,
				this.objectName,
				"DeleteFile____St",
				argBuffer,
				argBufferLength);
			argBufferLength = 0;

			result=Convert.ToBoolean(formatter.ReadBool(answerBuffer, ref argBufferLength));
			return result;
		}

		/// <summary>
		/// Returns the root folder configured on the remote host, not a local path; ListDir
		/// combines it with the user name over there.
		/// </summary>
		public virtual string GetLocalUsersRoot()
		{
			int					argBufferLength=0;
			byte[]				argBuffer = new byte[128];
			byte[]				answerBuffer;
			string				result;

			answerBuffer = remotingAdmin.SendCall(
				this.channelName,
				this.objectName,
				"GetLocalUsersRoot",
				argBuffer,
				argBufferLength);
			argBufferLength = 0;
			IFormatter				formatter;
			formatter = remotingAdmin.GetFormatter(this.channelName);

			result=formatter.ReadString(answerBuffer, ref argBufferLength);
			return result;
		}

		public virtual string GetTempDir()
		{
			int					argBufferLength=0;
			byte[]				argBuffer = new byte[128];
			byte[]				answerBuffer;
			string				result;

			answerBuffer = remotingAdmin.SendCall(
				this.channelName,
				this.objectName,
				"GetTempDir",
				argBuffer,
				argBufferLength);
			argBufferLength = 0;
			IFormatter				formatter;
			formatter = remotingAdmin.GetFormatter(this.channelName);

			result=formatter.ReadString(answerBuffer, ref argBufferLength);
			return result;
		}

		/// <summary>
		/// The filename string is written before the long, and the stub reads them back in that
		/// order. UpDownServer takes the long as ticks and shifts it by 1600 years, which puts it
		/// on the same scale as the file times ListDir writes.
		/// </summary>
		public virtual bool SetLastWriteTime(string filename, long lastWriteTime)
		{
			int					argBufferLength=0;
			byte[]				argBuffer = new byte[128];
			byte[]				answerBuffer;
			bool				result;
			IFormatter			formatter;

			formatter		=	remotingAdmin.GetFormatter(this.channelName);
			formatter.WriteString(filename, ref argBuffer, ref argBufferLength);
			formatter.WriteLong(lastWriteTime, ref argBuffer, ref argBufferLength);

			answerBuffer	=	remotingAdmin.SendCall(
				this.channelName,
				this.objectName,
				"SetLastWriteTime____StLo",
				argBuffer,
				argBufferLength);
			argBufferLength = 0;

			result=Convert.ToBoolean(formatter.ReadBool(answerBuffer, ref argBufferLength));
			return result;
		}

		/// <summary>
		/// Uses the generic Write and Read overloads instead of the typed ones. The stub decodes
		/// with the same overloads, so both sides must change together.
		/// </summary>
		public virtual bool SeekFile(long count)
		{
			int					argBufferLength=0;
			byte[]				argBuffer = new byte[128];
			byte[]				answerBuffer;
			bool				result;
			IFormatter			formatter;
			
			formatter		=	remotingAdmin.GetFormatter(this.channelName);
			formatter.Write(count, ref argBuffer, ref argBufferLength);
			answerBuffer	=	remotingAdmin.SendCall(
				this.channelName,
				this.objectName,
				"SeekFile____Lo",
				argBuffer,
				argBufferLength);
			argBufferLength = 0;

			formatter.Read(answerBuffer, ref argBufferLength, out result);

			return result;
		}

		/// <summary>
		/// The method string ListDir____StSt carries three values: user, resultFilename, then
		/// filesOnly. The stub reads all three. The result is the byte length of the listing
		/// written to resultFilename on the remote host, or 0.
		/// </summary>
		public virtual long ListDir(string user, string resultFilename, bool filesOnly)
		{
			int					argBufferLength=0;
			byte[]				argBuffer = new byte[128];
			byte[]				answerBuffer;
			long				result;
			IFormatter			formatter;

			formatter		=	remotingAdmin.GetFormatter(this.channelName);
			formatter.WriteString(user, ref argBuffer, ref argBufferLength);
			formatter.WriteString(resultFilename, ref argBuffer, ref argBufferLength);
			formatter.WriteBool(filesOnly, ref argBuffer, ref argBufferLength);

			answerBuffer	=	remotingAdmin.SendCall(
				this.channelName,
				this.objectName,
				"ListDir____StSt",
				argBuffer,
				argBufferLength);
			argBufferLength = 0;

			result=Convert.ToInt64(formatter.ReadLong(answerBuffer, ref argBufferLength));
			return result;
		}

		/// <summary>
		/// A dataCount of -1 asks the remote side for the whole file. Other values cap the read, so
		/// 50 returns at most the first 50 bytes.
		/// </summary>
		public virtual byte[] ReadDataFromFileAtOnce(string filename, int dataCount)
		{
			int					argBufferLength=0;
			byte[]				argBuffer = new byte[128];
			byte[]				answerBuffer;
			IFormatter			formatter;
			byte[]				result;
			
			formatter		=	remotingAdmin.GetFormatter(this.channelName);
			formatter.WriteString(filename, ref argBuffer, ref argBufferLength);
			formatter.WriteInt(dataCount, ref argBuffer, ref argBufferLength);
			
			answerBuffer	=	remotingAdmin.SendCall(
				this.channelName,
				this.objectName,
				"ReadDataFromFileAtOnce____StIn",
				argBuffer,
				argBufferLength);
			argBufferLength = 0;

			result=formatter.ReadByteArray(answerBuffer, ref argBufferLength);
			return result;
		}


		/// <summary>
		/// The remote side replaces any existing file and first closes any chunked transfer it had
		/// open, so do not interleave this call with an OpenFile, WriteFile and CloseFile sequence.
		/// </summary>
		public virtual bool WriteDataToFileAtOnce(string filename, byte[] data)
		{
			int					argBufferLength=0;
			byte[]				argBuffer = new byte[128];
			byte[]				answerBuffer;
			bool				result;
			IFormatter			formatter;
			
			formatter		=	remotingAdmin.GetFormatter(this.channelName);
			formatter.WriteString(filename, ref argBuffer, ref argBufferLength);
			formatter.WriteByteArray(data, ref argBuffer, ref argBufferLength);

			answerBuffer	=	remotingAdmin.SendCall(
				this.channelName,
				this.objectName,
				"WriteDataToFileAtOnce____StBya",
				argBuffer,
				argBufferLength);
			argBufferLength = 0;

			result=Convert.ToBoolean(formatter.ReadBool(answerBuffer, ref argBufferLength));
			return result;
		}

		/// <summary>
		/// Part of the chunked read sequence: OpenFile(name, false), optional SeekFile, repeated
		/// ReadFile, then CloseFile. The remote reader keeps its position between calls. Near the
		/// end of the file fewer than count bytes come back, and UpDownServer answers two zero
		/// bytes when no file is open.
		/// </summary>
		public virtual byte[] ReadFile(int count)
		{
			int					argBufferLength=0;
			byte[]				argBuffer = new byte[128];
			byte[]				answerBuffer;
			IFormatter			formatter;
			byte[] result;

			formatter		=	remotingAdmin.GetFormatter(this.channelName);
			formatter.WriteInt(count, ref argBuffer, ref argBufferLength);
			
			answerBuffer	=	remotingAdmin.SendCall(
				this.channelName,
				this.objectName,
				"ReadFile____In",
				argBuffer,
				argBufferLength);
			argBufferLength = 0;

			result=formatter.ReadByteArray(answerBuffer, ref argBufferLength);
			return result;
		}

		/// <summary>
		/// UpDownServer writes the whole array at the current position of the file opened with
		/// OpenFile(name, true).
		/// </summary>
		public virtual bool WriteFile(byte[] data, int count)
		{
			int					argBufferLength=0;
			byte[]				argBuffer = new byte[128];
			byte[]				answerBuffer;
			bool				result;
			IFormatter			formatter;

			formatter			=	remotingAdmin.GetFormatter(this.channelName);

			formatter.WriteByteArray(data, ref argBuffer, ref argBufferLength);
			formatter.WriteInt(count, ref argBuffer, ref argBufferLength);

			answerBuffer	=	remotingAdmin.SendCall(
				this.channelName,
				this.objectName,
				"WriteFile____ByaIn",
				argBuffer,
				argBufferLength);
			argBufferLength = 0;

			result=Convert.ToBoolean(formatter.ReadBool(answerBuffer, ref argBufferLength));
			return result;
		}

		/// <summary>
		/// Ends a chunked transfer; UpDownServer answers true even when nothing was open.
		/// </summary>
		public virtual bool CloseFile()
		{
			int					argBufferLength=0;
			byte[]				argBuffer = new byte[128];
			byte[]				answerBuffer;
			bool				result;
			IFormatter			formatter;

			answerBuffer = remotingAdmin.SendCall(
				this.channelName,
				this.objectName,
				"CloseFile",
				argBuffer,
				argBufferLength);
			argBufferLength = 0;
			formatter = remotingAdmin.GetFormatter(this.channelName);
			result=Convert.ToBoolean(formatter.ReadBool(answerBuffer, ref argBufferLength));
			return result;
		}

		/// <summary>
		/// With write true the remote file and its folder are created, and an existing file is
		/// truncated. With write false an existing file is opened for reading. Any file already
		/// open on the remote object is closed first, since that object holds only one at a time.
		/// </summary>
		public virtual bool OpenFile(string filename, bool write)
		{
			int					argBufferLength=0;
			byte[]				argBuffer = new byte[128];
			byte[]				answerBuffer;
			bool				result;
			IFormatter			formatter;

			formatter		=	remotingAdmin.GetFormatter(this.channelName);
			formatter.WriteString(filename, ref argBuffer, ref argBufferLength);
			formatter.WriteBool(write, ref argBuffer, ref argBufferLength);

			answerBuffer	=	remotingAdmin.SendCall(
				this.channelName,
				this.objectName,
				"OpenFile____StBo",
				argBuffer,
				argBufferLength);
			argBufferLength = 0;

			result=Convert.ToBoolean(formatter.ReadBool(answerBuffer, ref argBufferLength));
			return result;
		}
	}
}
