/*
 * Declares the file operations that a client can run on a remote host. These are stream-style
 * open, seek, read, write and close on one file, whole-file reads and writes, directory listing,
 * setting timestamps and deletion. A small struct holding a flag, a count and a byte array sits
 * beside it.
 */
namespace PRIROLOR.BasicEnv.Communication
{
	using PRIROLOR.Platform.Communication;

	[BKRemotable]
	public interface IUpDownServer
	{
		bool OpenFile(string filename, bool write);
		bool SeekFile(long count);
		bool CloseFile();
		bool WriteFile(byte[] data, int count);
		byte[] ReadFile(int count);
		bool WriteDataToFileAtOnce(string filename, byte[] data);
		byte[] ReadDataFromFileAtOnce(string filename, int dataCount);
		long ListDir(string user, string resultFilename, bool filesOnly);
		bool SetLastWriteTime(string filename, long lastWriteTime);
		string GetTempDir();
		string GetLocalUsersRoot();
		bool DeleteFile(string filename);
		bool CanSynchronize();
			
	}
	public struct ReadInfoStruct
	{
		public bool				validData;
		public int				amountOfData;
		public byte[] data;
	}
}
