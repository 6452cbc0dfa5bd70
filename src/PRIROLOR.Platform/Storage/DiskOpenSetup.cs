using System;
using System.IO;
using System.Text;
using System.Collections;
using PRIROLOR.Platform.Storage;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Represents an opened Setup file on disk.
	/// </summary>
	public class DiskOpenSetup : DiskOpenFile, IStorageOpenSetup
	{
		/// <summary>Length: 2 bytes</summary>
		private const int magicWordLength = 2;

		/// <summary>Length: 2 bytes</summary>
		private const int idLength = 2;

		/// <summary>Length: 2 bytes</summary>
		private const int versionLength = 2;

		/// <summary>Length: 2 bytes</summary>
		private const int firstLength16Length = 2;

		/// <summary>Length: 2 bytes</summary>
		private const int secondLength16Length = 2;
		
		/// <summary>Length: 2 bytes</summary>
		private const int checksumLength = 2;

		/// <summary>Sum of fields predeeding the dynamic part: magicWordLength+ idLength+ versionLength+ firstLength16Length = 2+2+2+2 = 8 bytes</summary>
		private const int prologLength = magicWordLength+idLength+versionLength+firstLength16Length;

		/// <summary>Epilogue length: secondLength16Length + checksumLength = 2+2 = 4 bytes</summary>
		private const int epilogLength = secondLength16Length+checksumLength;

		/// <summary>Number of bytes in the "fixed" section of the setup entity on disk.</summary>
		private const int fixedLength = prologLength + epilogLength;

		/// <summary>get/set the magic 2-byte word value</summary>
		private byte[] magicWordValue;

		/// <summary>True if this open setup has been created (parameters written to disk).
		///	false if the setup has only been opened from disk.</summary>
		private bool isCreated;

		/// <summary>SetupFileWriter is used to write Setup files.</summary>
		private SetupFileWriter setupFileWriter;

		/// <summary>SetupFileReader is used to READ Existing Setup files.</summary>
		private SetupFileReader setupFileReader;

		/// <summary>Unordered collection of parameter groups.  THIS CAN BE THE FIRST STEP TO THE CREATION OF A NEW SETUP,
		///	used to then create the collection of storage disk parameters.</summary>
		private ArrayList groups;

		/// <summary>Unordered collection of parameter groups, that are of the opaque type.
		///	Opaque groups are used to hold unknown parameter groups, when reading a setup file from disk.
		///	Their primary use is to pass through parameter group information when migrating from one
		/// software version to another.</summary>
		private ArrayList opaqueGroups;

		/// <summary>
		/// Constructor for this open setup class.
		/// 
		/// Either create a new Setup file, or open an existing one, for read,
		/// write or read-write operations.
		/// 
		/// Operation is managed by the FileAccess and openMode parameters.
		/// </summary>
		///
		/// <param name="diskSetup">the closed, non-open DiskSetup class</param>
		/// <param name="access">The required access operations. The values of access and openMode are only usable in defined combinations. The allowed values are: Open/Read, Save As/Create/Write and Open/ReadWrite.</param>

		public DiskOpenSetup(DiskSetup diskSetup, FileAccess access, FileMode fileMode) : base(diskSetup,fileMode, access)
		{
			// The two marker bytes open every record; ReadGroup compares against this same array,
			// so both sides must agree on it.
			magicWordValue = new byte[]{0x47,0x3A}; isCreated = false; groups = null; opaqueGroups = null;
			
			groups = new ArrayList();
			opaqueGroups = new ArrayList();
			isCreated = false;
			
			// Only Open and Create are accepted; any other FileMode throws after the base file has
			// been opened.
			switch(fileMode)
			{
				case FileMode.Open:
					//Open existing setup. Already exists on disk from previous save.
					InternalOpen(access);
					break;
				case FileMode.Create:
					//A new setup will be written to disk, after it has been configured.
					break;						
				default:
					throw new ArgumentOutOfRangeException("fileMode", string.Format("DiskOpenSetup constructor. FileMode: '{0}' must be create or open", fileMode.ToString()));
			}
		}
		
		/// <summary>
		/// InternalOpen is only called as a subtask to the parent constructor.		
		/// </summary>
		/// 
		///<param name="access">Required access rights, e.g. read, write, read - write</param>
		private void InternalOpen(FileAccess access)
		{
			// groups is set just before this call, so this check guards only against a changed
			// call order.
			if(groups == null)
				throw new InvalidOperationException("Cannot open empty setup");	//Quick check for consistency			

			//Excecute open
			switch(access)
			{
				case FileAccess.Read:
					//Open for read
					setupFileReader = new SetupFileReader((FileStream)Stream);										
					// A setup read from disk counts as created, so IsCreated is true without
					// CreateEnd.
					isCreated = true;
					break;					
				case FileAccess.ReadWrite:
					//Open for read and write access
					setupFileReader = new SetupFileReader((FileStream)Stream);
					setupFileWriter = new SetupFileWriter((FileStream)Stream);
					isCreated = true;
					break;								
				// Write alone is refused because reading groups back needs a reader; the default
				// case falls into the same throw.
				default:
				case FileAccess.Write:
					throw new NotImplementedException("InternalOpen only implemented for FileAccess.Read and FileAccess.ReadWrite");
			}
			
		}//InternalOpen

		/// <summary>
		/// For a new setup file which has now been configured with parameter groups using the AddGroup()
		/// method, prepare the setup file for writing to disk.
		/// </summary>
		public void CreateEnd()
		{
			//Quick check for consistency
			if(groups==null)
				throw new InvalidOperationException("Cannot create empty setup");					
			// A setup with no groups cannot be finished, since IsConfigured requires at least one
			// group.
			if(!IsConfigured)
				throw new InvalidOperationException("Cannot create a setup that isn't fully configured");					
		
			//Create new SetupFileWriter - Unlike EX version, this setup file writer is created AFTER open for write.
			setupFileWriter = new SetupFileWriter((FileStream)Stream);
			
			//Now mark setup file as created.
			isCreated = true;
		}//CreateEnd
		
		/// <summary>
		/// Both collections are emptied before the streams close, so an object closed this way
		/// reports IsConfigured false.
		/// </summary>
		public void Close()
		{
			//Prepare for exit.
			groups = new ArrayList();
			opaqueGroups = new ArrayList();
			
			// The finally block clears both helpers and closes the base file even if closing the
			// writer or reader throws.
			try
			{
				if(setupFileWriter!=null)
					setupFileWriter.Close();
				if(setupFileReader!=null)
					setupFileReader.Close();
			}
			finally
			{
				setupFileWriter = null;
				setupFileReader = null;
				
				base.Close();
			}
		}//Close

		/// <summary>
		/// For a new setup file being created using this Open Setup object, add
		/// configured parameter groups.
		/// </summary>
		///
		/// <param name="groupToAdd">The parameter group to add to the unordered collection of groups.</param>
		public void AddGroup(IStorageParameterGroup groupToAdd)
		{
			// Duplicate group ids are not rejected; on read only the first group with a matching
			// id receives the data.
			groups.Add(groupToAdd);			
		}//AddGroup
				
		/// <summary>
		/// get the configured state
		/// </summary>
		public bool IsConfigured { get{ if(groups==null || groups.Count == 0) return false; else return true; } }

		/// <summary>
		/// get the created state
		/// </summary>
		public bool IsCreated { get { return isCreated; } }
		
		/// <summary>
		/// Write the setup to the storage setup (file) on disk.
		/// Opaque groups are also added to the setup, providing backwards compatibility
		/// across software releases.
		/// </summary>
		public void WriteToStorageSetup()
		{
			//Process non-opaque groups:
			foreach(IStorageParameterGroup parGroup in groups)
			{
				// Known groups are written before opaque ones, so a rewritten file may order its
				// records differently from the file it was read from.
				WriteGroup(parGroup);
			}
			
			//Process OpaqueGroups
			foreach(IStorageParameterGroup parGroup in opaqueGroups)
			{
				WriteGroup(parGroup);				
			}
		}//WriteToStorageSetup

		
		
		
		/// <summary>
		/// Reads an existing setup [from disk] to unordered collection.
		/// 
		/// Each parameter group found will be checked to determine if an entry already exists 
		/// in the group collection.	
		/// If an entry already exists, the data will parsed directly into the parameter group.
		/// This method is used for a new software releases that have been left compatible with older
		/// setup files.
		/// If no such parameter group is found, yet the setup file contains group information,
		/// the parameter group is then added to the opaque group unodered collection.
		/// Opaque groups are used to hold unknown parameter groups. Their primary
		/// use is to pass through parameter group information when migrating from one
		/// software version to another.  This behaviour is used when reading from one setup file,
		/// and writing to another.
		/// </summary>
		public void ReadFromStorageSetup()
		{
			// Records are read back to back until the stream position reaches its length; a
			// partial record at the end makes the length checks in ReadGroup throw.
			while(!setupFileReader.EndOfFile)
			{	
				ReadGroup();				
			}//while		
		}//ReadFromStorageSetup

		/// <summary>Write one group to disk</summary>
		private void WriteGroup(IStorageParameterGroup group)
		{
			//Get the parameter group meta data
			ushort theGroupId = (ushort)group.GroupId;
			ushort theGroupVersion = (ushort)group.Version;

			//GetStructuredParameterBytes() for byte arrays to be written.
			byte[][] parametersInBytes=null;
			// The casts below keep only the low 16 bits, so content longer than 65535 bytes stores
			// a wrong length and fails the check at the end of this method.
			int byteLength = group.ParametersToBytes(out parametersInBytes);
			ushort bytes16 = (ushort)byteLength;
			
			//write to storage
			if(setupFileWriter == null)
				throw new System.IO.IOException("WriteGroup: File is not open for write access");
				
			// Reset clears the byte count and checksum so both cover just this record.
			setupFileWriter.Reset();
			setupFileWriter.Write(magicWordValue);
			setupFileWriter.Write(theGroupId);
			setupFileWriter.Write(theGroupVersion);
			setupFileWriter.Write(bytes16);
			for (int i = 0; i < parametersInBytes.GetLength(0); i++)
				setupFileWriter.Write(parametersInBytes[i]);
			setupFileWriter.Write(bytes16);
			// The checksum is read before it is written, so it covers every byte of the record
			// except itself.
			setupFileWriter.Write(setupFileWriter.CheckSum);
			int sfwLength = setupFileWriter.Length;
			// Worked example: 10 content bytes give 8 prolog + 10 + 4 epilog = 22 bytes written.
			if(sfwLength != (fixedLength + byteLength))
				throw new System.IO.IOException("Number of bytes written is inconsistent with length fields.");
		}//WriteGroup

		/// <summary>Read one parameter group from disk.
		/// Format of one group record:
		///		GroupID:		ushort / 2 bytes
		///		GroupVersion:	ushort / 2 bytes
		///		length:			ushort / 2 bytes
		///		contents:	[length is in bytes] (length) bytes
		///		length:			ushort / 2 bytes;			//repeat for simple checksum
		///		Checksum:		ushort / 2 bytes			//sum of bytes in entry
		/// </summary>
		private void ReadGroup()
		{
			//Local variables to be parsed from disk
			byte[]	magicWord = new byte[magicWordLength];
			ushort	savedGroupID = 0;				//group id parsed from disk
			ushort	savedGroupVersion = 0;			//group version parsed from disk
			ushort	bytes16 = 0;					//record byte count parsed from disk
			ushort 	lastBytes16 = 0;				//record byte count parsed from disk
			ushort 	checksum = 0;					//record checksum parsed from disk, for comparison with computed checksum
			ushort	computedChecksum = 0;			//Computed checksum
			
			// Resetting per record keeps Length and CheckSum relative to the start of this record.
			setupFileReader.Reset();
		
			setupFileReader.Read(out magicWord,magicWord.GetLength(0));		
			setupFileReader.Read(out savedGroupID);		
			setupFileReader.Read(out savedGroupVersion);		
			setupFileReader.Read(out bytes16);

			//Read content array of bytes
			byte[] contentsTemp = new byte[bytes16];		//created to obtain length, then discarded. 
			// ReadBytes returns fewer bytes at end of stream; the length check below catches that
			// case.
			setupFileReader.Read(out contentsTemp, bytes16);		//reading actual contents
			
			//Last part of record, for checksum comparison
			int lengthAfterContent = setupFileReader.Length;
			setupFileReader.Read(out lastBytes16);			
			// The checksum is taken after the trailing length and before the stored checksum,
			// matching how WriteGroup computed it.
			computedChecksum = setupFileReader.CheckSum;
			setupFileReader.Read(out checksum);		
			int lengthAfterChecksum = setupFileReader.Length;
			
			//Check fields read from byte array
			if(    magicWord[0] != magicWordValue[0]
				|| magicWord[1] != magicWordValue[1])
			{
				throw new System.IO.IOException("Invalid Magic Word read from file.");
			}
			else if(bytes16 != lastBytes16)
			{
				throw new System.IO.IOException("Two different length fields read from file.");
			}
			else if( lengthAfterContent != (bytes16 +prologLength)
					||lengthAfterChecksum != (fixedLength + bytes16))
			{
				throw new System.IO.IOException("Length fields inconsistent with number of bytes read from file.");
			}
			else if(checksum != computedChecksum)
			{
				throw new System.IO.IOException("Wrong checksum read from file");
			}	
				
			//Check group exists in list
			int groupCount = groups.Count;
			bool foundTheGroup = false;

			IStorageParameterGroup parameterGroup = null;
			// The loop stops at the first group whose id matches.
			for(int i=0; i< groupCount && foundTheGroup ==false;++i)
			{
				parameterGroup = (IStorageParameterGroup)groups[i];
				if(parameterGroup.GroupId == savedGroupID)
				{
					// The stored version goes to the group so it can parse contents from an older
					// layout.
					parameterGroup.BytesToParameters(contentsTemp, bytes16,savedGroupVersion);
					foundTheGroup = true;
				}
			}//for
			
			//Check Group not read yet in opaque group collection
			if(foundTheGroup==false)
			{
				// Unknown ids are kept as raw bytes so WriteToStorageSetup can write them back
				// unchanged.
				IStorageParameterGroup opaqueGroup = new OpaqueGroup(savedGroupID, savedGroupVersion, contentsTemp);
				opaqueGroups.Add(opaqueGroup);
			}//if
		
		}//ReadGroup

		/// <summary>
		/// Special PArameterGroup class in the Setup format.
		/// OpaqueGroups contains an array of bytes which are not processed by the Setup class,
		/// and can therefore we written back to disk the same way they came in.
		/// Opaque groups are used to hold unknown parameter groups. Their primary
		/// use is to pass through parameter group information when migrating from one
		/// software version to another.
		/// </summary>
		private class OpaqueGroup : ParameterGroup
		{
			private byte[]		variablePart =null;

			/// <summary>
			/// Initialise the opaque group, filling in default id, version values, as well
			/// as storing a copy of the input variable part.
			/// </summary>
			public OpaqueGroup(int id, int version, byte[] variablePart)
			{
				GroupId = id;
				Version = version;
				// The content is cloned, so later changes to the caller's array do not reach the
				// stored bytes.
				this.variablePart = (byte[])variablePart.Clone();					
			}//OpaqueGroup	

			/// <summary>
			/// Override: return the bytes that make up the variable part of the object
			/// </summary>
			///
			/// <param name="byteRepresentations">Receives the variable part as a single byte array.</param>
			/// 
			/// <returns>The number of bytes in the Set</returns>
			public override int ParametersToBytes(out byte[][] byteRepresentations)
			{
				//Set out parameter
				byteRepresentations = new byte[1][];
				// The whole content goes out as one array, so the written length equals the length
				// read.
				byteRepresentations[0] = variablePart;
		
				return variablePart.GetLength(0);
			}
			
			/// <summary>
			///	Do nothing, since we can't initialise any parameters.
			/// </summary>
			protected override void SetupLoaded(int savedVersion){}
			
		}//OpaqueGroup

		/// <summary>
		/// Write the the current setup (not Version Register) in text format to disk.  
		/// All parameter groups in setup are written to the file.
		/// The file is closed at end of function.
		/// </summary>
		///
		/// <param name="textFileName">Name of the text file to write.</param>
		public void WriteToTextFile(string textFileName)
		{
			//Create filestream.  NOTE: Text Encoding.Unicode writes an extra character at the begining.
			Stream TextStream = new FileStream(textFileName, FileMode.Create, FileAccess.Write, FileShare.Write, 4096);
			// Only groups that derive from ParameterGroup can write themselves; others get a
			// notice line instead, and opaque groups are not written at all.
			StreamWriter writer = new StreamWriter(TextStream, Encoding.ASCII);

			//Loop over parameter groups, send each one to file.
			foreach(IStorageParameterGroup iGroup in groups)
			{
				if(iGroup is ParameterGroup)
				{
					ParameterGroup group = (ParameterGroup)iGroup;
					group.WriteToTextFile(writer);
				}
				else
					writer.WriteLine("Could NOT write parameter group {0} to stream as it is not of type ParameterGroup", iGroup.GroupId);
			}//foreach
			
			//Close file.
			writer.Close();
			TextStream.Close();
		}//WriteToTextFile
	}//class DiskOpenSetup
}//namespace
