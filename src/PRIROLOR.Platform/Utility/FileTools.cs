using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Hardware;
using PRIROLOR.Platform.Utility.Win32;

namespace PRIROLOR.Platform.Utility
{
	#region Class FileTools
	/// <summary>
	/// Internal class defining basic file operations.
	/// </summary>
	public class FileTools
	{
		#region Variables
		/// <summary>
		/// Handle of the open file.
		/// </summary>
		protected	IntPtr	fd;
		#endregion
	
		#region Create Access
		/// <summary>
		/// Class constructor.
		/// </summary>
		public FileTools()
		{
			fd = IntPtr.Zero;
		}
		#endregion

		#region Write Functions
		public unsafe void Write(char Value)
		{
			if(fd == (IntPtr)0) return;
			int nBytesWritten;
			// Only the low byte of the character is written, so header tags must be single-byte
			// characters.
			byte val = (byte)Value;
			if(!Win32.File.WriteFile(fd,(IntPtr)(&val),Marshal.SizeOf(val),out nBytesWritten,(IntPtr)0))
				throw new Exception(Error.GetFormatMessage(Error.GetLastError()));
		}

		public unsafe void Write(int Value)
		{
			if(fd == (IntPtr)0) return;
			int nBytesWritten;
			if(!Win32.File.WriteFile(fd,(IntPtr)(&Value),Marshal.SizeOf(Value),out nBytesWritten,(IntPtr)0))
				throw new Exception(Error.GetFormatMessage(Error.GetLastError()));
		}

		[CLSCompliant(false)]
		public unsafe void Write(uint Value)
		{
			if(fd == (IntPtr)0) return;
			int nBytesWritten;
			if(!Win32.File.WriteFile(fd,(IntPtr)(&Value),Marshal.SizeOf(Value),out nBytesWritten,(IntPtr)0))
				throw new Exception(Error.GetFormatMessage(Error.GetLastError()));
		}

		[CLSCompliant(false)]
		public unsafe void Write(ushort Value)
		{
			if(fd == (IntPtr)0) return;
			int nBytesWritten;
			if(!Win32.File.WriteFile(fd,(IntPtr)(&Value),Marshal.SizeOf(Value),out nBytesWritten,(IntPtr)0))
				throw new Exception(Error.GetFormatMessage(Error.GetLastError()));
		}
		#endregion
		
		#region Read Functions
		[CLSCompliant(false)]
		unsafe public bool ReadChar(out char Val)
		{
			if(fd == (IntPtr)0)
			{
				Val = (char)' ';
				return false;
			}
			char val = (char)0;
			int nBytesRead = 0;
			int ntoRead = 1;
			// One byte is read into a two-byte char that starts at zero, so the result holds just
			// that byte.
			bool ret = Win32.File.ReadFile(fd,(IntPtr)(void*)&val,ntoRead,out nBytesRead,(IntPtr)0);
			if(!ret)
				throw new Exception(Error.GetFormatMessage(Error.GetLastError()));
			Val = val;
			return true;
		}
		#endregion

		#region File Functions
		public void OpenFile(string fileName)
		{
			OpenFile(fileName, Win32.File.GENERIC_WRITE | Win32.File.GENERIC_READ, 
				Win32.File.CREATE_ALWAYS);
		}

		public void OpenFile(string fileName, int accessMode, int creationMode)
		{
			// Only one handle is held at a time; a second open without CloseFile fails instead of
			// leaking the first handle.
			if(fd != (IntPtr)0)
				throw new Exception("An open file already exists");
			fd = Win32.File.CreateFile(fileName,accessMode,0,null,creationMode,
				Win32.File.FILE_ATTRIBUTE_NORMAL,(IntPtr)0);
			if(fd == (IntPtr)0 || fd == (IntPtr)(-1))
			{
				fd = (IntPtr)0;
				throw new Exception(Error.GetFormatMessage(Error.GetLastError()));
			}
		}

		public void CloseFile()
		{
			if(fd == (IntPtr)0) return;
			Win32.File.CloseHandle(fd);
			// Clearing the handle makes later writes and closes return without doing anything.
			fd = (IntPtr)0;
		}

		public void SetFilePointer(int distanceToMove,int moveMethod)
		{
			if(fd == (IntPtr)0) return;
			int rc = Win32.File.SetFilePointer(fd,distanceToMove,(IntPtr)0,moveMethod);
			if(rc == -1)
				throw new Exception(Error.GetFormatMessage(Error.GetLastError()));
		}
		#endregion
	}
	#endregion


	#region Class WavFile
	/// <summary>
	/// Wav File class.
	/// </summary>
	public class WavFile : FileTools
	{
		#region Wav file format

		private class WAVEFORMATEX
		{
			public ushort wFormatTag;
			public ushort nChannels;
			public uint   nSamplesPerSec; 
			public uint   nAvgBytesPerSec;
			public ushort nBlockAlign;
			public ushort wBitsPerSample;
			public ushort cbSize;
		}
		#endregion

		#region Local Variables

		private WAVEFORMATEX	waveformatex;
		private	int				noOfSamples;
		
		private	ushort			WAVE_FORMAT_PCM		= 1;
		private	int				samplingFrequency	= 22050;
		private	SoundCardMode	channels			= SoundCardMode.Mono;
		private	int				bytesPerSample		= 2;
		private	string			fileName			= "SoundAnnotation.wav";
		#endregion
		
		#region Create Access
		/// <summary>
		/// Constructor for wav file.
		/// </summary>
		public WavFile()
		{
		}
		#endregion
		
		#region Operations

		public void Open()
		{
			try
			{
				// The format must be built before WriteHeader, which reads waveformatex; the count
				// is reset after the header, so samples before Open are not counted.
				UpdateFormat();
				OpenFile(fileName);
				WriteHeader();
				noOfSamples = 0;
			}
			catch
			{
				throw;
			}
		}

		private void WriteHeader()
		{
			try
			{
				// The fmt chunk is written with exactly 16 bytes; cbSize is never written, so the
				// header stays 44 bytes and Close can patch fixed offsets.
				int fmtSize = 16;
				// Both size fields are written as placeholders and rewritten by Close once the
				// sample count is known; a file not closed keeps the placeholders.
				int fileSize = 0;

				Write('R');
				Write('I');
				Write('F');
				Write('F');
				Write(fileSize);

				Write('W');
				Write('A');
				Write('V');
				Write('E');

				Write('f');
				Write('m');
				Write('t');
				Write(' ');
				Write(fmtSize);

				Write(waveformatex.wFormatTag);
				Write(waveformatex.nChannels);
				Write(waveformatex.nSamplesPerSec);
				Write(waveformatex.nAvgBytesPerSec);
				Write(waveformatex.nBlockAlign);
				Write(waveformatex.wBitsPerSample);

				Write('d');
				Write('a');
				Write('t');
				Write('a');
				Write(noOfSamples);
			}
			catch
			{
				throw;
			}
		}

		public void Close()
		{
			try
			{
				// The RIFF size field sits at byte 4 and equals the file length minus 8; with the
				// fixed 44-byte header that is data bytes + 36. The factor 2 assumes 16-bit mono,
				// e.g. 1000 samples gives 2036.
				SetFilePointer(4,Win32.File.FILE_BEGIN);
				Write(noOfSamples * 2 + 36);
				// The data chunk size field sits at byte 40: 12 bytes of RIFF/WAVE, 24 bytes of
				// fmt chunk, then "data" and its 4-byte size. Here 1000 samples gives 2000.
				SetFilePointer(40,Win32.File.FILE_BEGIN);
				Write(noOfSamples * 2);
				CloseFile();
			}
			catch
			{
				throw;
			}
		}

		private void UpdateFormat()
		{
			waveformatex = new WAVEFORMATEX();
			waveformatex.wFormatTag = WAVE_FORMAT_PCM;
			waveformatex.nChannels = (ushort)channels;
			waveformatex.nSamplesPerSec = (uint)samplingFrequency;
			// Bits are fixed at 16 whatever BytesPerSample holds, e.g. 22050 Hz stereo gives 22050
			// * 2 * 2 = 88200 bytes per second.
			waveformatex.nAvgBytesPerSec = (uint)(samplingFrequency * (ushort)channels * 16/8);
			// One block is one sample for every channel: 2 bytes mono, 4 bytes stereo.
			waveformatex.nBlockAlign = (ushort)((ushort)channels * 16 / 8);
			waveformatex.wBitsPerSample = 16;
			waveformatex.cbSize = 0;
		}

		public void Write(IntPtr buffer,int numberOfSamples)
		{
			try
			{
				int bytesWritten;
				// Byte count is numberOfSamples * 2, matching the 16-bit size in the header; a
				// multi-channel buffer counts each channel's value as a sample here.
				if(!Win32.File.WriteFile(fd,buffer,numberOfSamples * 2,out bytesWritten,(IntPtr)0))
					throw new Exception(Error.GetFormatMessage(Error.GetLastError()));
				// The running total drives the size fields patched by Close, so it must count
				// every sample written since Open.
				noOfSamples+=numberOfSamples;
			}
			catch
			{
				throw;
			}
		}
		#endregion
		
		#region Properties
		/// <summary>
		/// Gets or sets the frequency at which the wave data will be sampled.
		/// </summary>
		/// <value> Sampling frequency in herz </value>
		/// <exception cref="IsFormatSupported">
		/// Thrown if the sampling frequency is not supported by the sound card
		/// </exception>
		public int SamplingFrequency
		{
			get
			{
				return samplingFrequency;
			}
			set
			{
				// The card is checked for the full new combination before the value is stored, so
				// a rejected value leaves the old one in place.
				WaveInOut.IsFormatSupported(false,value,(int)channels,bytesPerSample);
				samplingFrequency = value;
			}
		}


		/// <summary> 
		/// Gets or sets the number of sound card channels. 
		/// </summary>
		/// <value> Number of sound card channels </value>
		/// <exception cref="IsFormatSupported">
		/// Thrown if the sound card mode is not supported by the sound card
		/// </exception>
		public SoundCardMode Channels
		{
			get
			{
				return channels;
			}
			set
			{
				WaveInOut.IsFormatSupported(false,samplingFrequency,(int)value,bytesPerSample);
				channels = value;
			}
		}
	
		/// <summary> 
		/// Gets or sets the number of bytes for each sample.  
		/// </summary>
		/// <value>
		/// Number of bytes for each sample 
		/// </value>
		/// <exception cref="IsFormatSupported">
		/// Thrown if the sound card does not support this number of bytes for each sample.
		/// </exception>
		public int BytesPerSample
		{
			get
			{
				return bytesPerSample;
			}
			set
			{
				WaveInOut.IsFormatSupported(false,samplingFrequency,(int)channels,value);
				bytesPerSample	= value;
			}
		}
	
		/// <summary>
		/// Gets or sets name of the Wav file.
		/// </summary>
		/// <value>
		/// Returns or sets the name of the Wav file.
		/// </value>
		public string FileName 
		{
			get
			{
				return fileName;
			}
			set
			{
				fileName = value;
			}
		}

		#endregion
	
	}
	#endregion
	#region Wav File Header
	/// <summary>
	/// Wav file header reader.
	/// </summary>
	public class WavHeader
	{
		#region Private Member Variables

		/// <summary>
		/// Binary reader.
		/// </summary>
		/// <value>Good to know the Binary Reader.</value>
		private BinaryReader reader;

		/// <summary>
		/// Arraylist of Chunck information.
		/// </summary>
		private ArrayList  chuncks;

		/// <summary>
		/// Format information.
		/// </summary>
		private short format;

		/// <summary>
		/// Number of channels.
		/// </summary>
		private ushort numberOfChannels;

		/// <summary>
		/// Sample frequency.
		/// </summary>
		private uint samplingFrequency;

		/// <summary>
		/// Bytes per second.
		/// </summary>
		private uint bytesPerSecond;

		/// <summary>
		/// Block align.
		/// </summary>
		private ushort blockAlign;

		/// <summary>
		/// Bits per sample.
		/// </summary>
		private ushort bitsPerSample;

		/// <summary>
		/// Number of samples per channel.
		/// </summary>
		private uint samplesPerChannel;

		/// <summary>
		/// Start position of data.
		/// </summary>
		private long startPositionOfData;

		/// <summary>
		/// File format version.
		/// </summary>
		private string fileFormatVersion;

		/// <summary>
		/// Date and Time of creation.
		/// </summary>
		private string creationDateTime;

		/// <summary>
		/// Name of the transducer.
		/// </summary>
		private string transducerName;

		/// <summary>
		/// Transducer sensitvity.
		/// </summary>
		private string transducerSensitivity;

		/// <summary>
		/// Condition amplifier gain.
		/// </summary>
		private string conditioningAmplifierGain;

		/// <summary>
		/// Datarecorder gain.
		/// </summary>
		private string datRecorderGain;

		/// <summary>
		/// Calibration factor.
		/// </summary>
		private string calibrationFactor;

		/// <summary>
		/// Normalizing factor.
		/// </summary>
		private string normalizationFactor;

		/// <summary>
		/// Scaling factor.
		/// </summary>
		private double scalingFactor;

		/// <summary>
		/// Peak value.
		/// </summary>
		private string fullScaleLevel;

		/// <summary>
		/// Operating mode.
		/// </summary>
		private string mode;

		/// <summary>
		/// Equipment used for recording.
		/// </summary>
		private string recordingEquipment;
		#endregion

		#region Chunck information

		/// <summary>
		/// Chunck information structure.
		/// </summary>
		/// <value>
		/// Info regarding chunck format.
		/// </value>
		[CLSCompliant(false)]
		public struct ChunckInfo
		{
			/// <summary>
			/// Name.
			/// </summary>
			public string name;
			/// <summary>
			/// Size.
			/// </summary>
			public uint size;
			/// <summary>
			/// Content position.
			/// </summary>
			public long contentPosition;
		}
		#endregion

		#region Create access

		/// <summary>
		///  Constructor with specified Binary reader.
		/// </summary>
		/// <param name="reader">Wav file reader.</param>
		public WavHeader(BinaryReader reader)
		{
			this.reader = reader;
		}
		#endregion
		
		#region Operations

		/// <summary>
		/// Reads the wave file header using the Binary reader.
		/// </summary>
		/// <returns>The relevant info from the wav file.</returns>
		public bool Read()
		{
			try
			{
				// Reset the member variables
				Reset();
			
				// Let's position at the begining of the file.
				reader.BaseStream.Seek(0, SeekOrigin.Begin);
				// Verify this is a RIFF file
				uint riff = reader.ReadUInt32();
				if((riff != StringToInt32("RIFF")))
					throw new InvalidDataException();
				
				// We don't need this information
				reader.ReadUInt32();			
				uint waveType = reader.ReadUInt32();
				if(waveType != StringToInt32("WAVE"))
					throw new InvalidDataException();
			
				ChunckInfo chunk;
				bool ChuncksAvailable = true;
				uint ChunkSize = 0;
				while (ChuncksAvailable)
				{
					// The first pass skips zero bytes; each later pass skips the previous chunk's
					// contents to reach the next chunk header.
					reader.BaseStream.Seek(ChunkSize, SeekOrigin.Current);

					chunk = new ChunckInfo();
					chunk.name = Int32ToString(reader.ReadUInt32());
					chunk.size = reader.ReadUInt32();
					chunk.contentPosition = reader.BaseStream.Position;

					chuncks.Add(chunk);
					// Walking stops once a chunk reaches the end of the stream, so the final chunk
					// is not followed by another header read.
					ChunkSize = chunk.size + (chunk.size & 1);
					ChuncksAvailable = (chunk.contentPosition + ChunkSize) < reader.BaseStream.Length;
				}
			
				// Let's see which chuncks are available	
				int index;
				// When a chunk name appears more than once, only the first entry is used.
				if(ChunkAvailable("fmt ",chuncks,out index))
				{
					reader.BaseStream.Seek(((ChunckInfo)chuncks[index]).contentPosition,SeekOrigin.Begin);
					format = reader.ReadInt16();
					numberOfChannels = reader.ReadUInt16();
					samplingFrequency = reader.ReadUInt32();
					bytesPerSecond = reader.ReadUInt32();
					blockAlign = reader.ReadUInt16();
					bitsPerSample = reader.ReadUInt16();
				}
				else
					throw new InvalidDataException();
					
				if(ChunkAvailable("data",chuncks,out index))
				{
					// Sample frames per channel, e.g. a 2000-byte data chunk with a 4-byte block
					// align gives 500.
					samplesPerChannel = ((ChunckInfo)chuncks[index]).size / blockAlign;
					startPositionOfData = ((ChunckInfo)chuncks[index]).contentPosition;
				}
				else
					throw new InvalidDataException();

				if(ChunkAvailable("bkdk",chuncks,out index))
				{
					reader.BaseStream.Seek(((ChunckInfo)chuncks[index]).contentPosition,SeekOrigin.Begin);
					fileFormatVersion = ReadString(reader);
					creationDateTime = ReadString(reader);
					transducerName = ReadString(reader);
					transducerSensitivity = ReadString(reader);
					// Strings read without storing are skipped to keep the fields after them in
					// place.
					ReadString(reader);
					conditioningAmplifierGain = ReadString(reader);
					ReadString(reader);
					datRecorderGain = ReadString(reader);
					ReadString(reader);
					calibrationFactor = ReadString(reader);
					
					// Values in the chunk are parsed with an en-US number format so the decimal
					// point does not depend on the machine's culture.
					CultureInfo english = new CultureInfo("en-US");
					// Version 02.10 scales by the calibration factor over 32768, the full range of
					// a 16-bit sample; version 02.00 uses the inverse of the normalization factor;
					// any other version leaves the factor at 0.
					if(fileFormatVersion == "02.10")
						scalingFactor = Double.Parse(calibrationFactor,english.NumberFormat)/ 32768.0;
					normalizationFactor = ReadString(reader);
					if(fileFormatVersion == "02.00")
						scalingFactor = 1.0 / Double.Parse(normalizationFactor,english.NumberFormat);
					fullScaleLevel = ReadString(reader);
					// Only version 02.10 stores the mode string, so reading it for other versions
					// would shift the equipment field.
					if(fileFormatVersion == "02.10")	
						mode = ReadString(reader);
					recordingEquipment = ReadString(reader);
				}
				
				if(ChunkAvailable("bkEx",chuncks,out index))
				{
					reader.BaseStream.Seek(((ChunckInfo)chuncks[index]).contentPosition,SeekOrigin.Begin);
					// Seven newline-ended lines are read through and discarded.
					ReadLine(reader);
					ReadLine(reader);
					ReadLine(reader);
					ReadLine(reader);
					ReadLine(reader);
					ReadLine(reader);
					ReadLine(reader);
					// don't have extended data use for anything at the moment. 
				}
				return true;
			}
			catch
			{
				// Any failure, including a bad tag, missing fmt or data chunk, or end of stream,
				// is reported as false rather than thrown.
				return false;
			}
		}

		/// <summary>
		/// Clears all state so a second Read on the same reader does not keep chunks or values from
		/// the last file.
		/// </summary>
		private void Reset()
		{
			chuncks = new ArrayList();
			format = 0;
			numberOfChannels = 0;
			samplingFrequency = 0;
			bytesPerSecond = 0;
			blockAlign = 0;
			bitsPerSample = 0;
			fileFormatVersion = "";
			creationDateTime = "";
			transducerName = "";
			transducerSensitivity = "";
			conditioningAmplifierGain = "";
			datRecorderGain = "";
			calibrationFactor = "";
			scalingFactor = 0.0;
			normalizationFactor = "";
			fullScaleLevel = "";
			mode = "";
			recordingEquipment = "";
		}

		/// <summary>
		/// Packs four characters little-endian, first character in the low byte, matching how
		/// ReadUInt32 sees a tag on disk.
		/// </summary>
		private int StringToInt32(string s)
		{
			// Tags are always exactly four characters.
			if(s.Length != 4)
				throw new InvalidOperationException();
			int val = 0;
			for(int i = 0;i < 4;i++)
				val+= ((byte)s[i])<<(8 * i);			
			return val;
		}

		/// <summary>
		/// Inverse of StringToInt32: the low byte becomes the first character.
		/// </summary>
		private string Int32ToString(uint value)
		{
			string s = "";
			for(int i = 0;i < 4;i++)
			{
				s += (char)(value & 0xFF);
				value >>= 8;
			}
			return s;
		}

		private bool ChunkAvailable(string chunckName,ArrayList chuncks, out int index)
		{
			bool isAvailable = false;
			// Index counts up to the match; when no match exists it ends equal to the list count
			// and the result is false.
			index = 0;
			foreach(ChunckInfo chunk in chuncks)
			{
				if(chunk.name == chunckName)
				{
					isAvailable = true;
					break;
				}
				index++;
			}
			return isAvailable;
		}

		/// <summary>
		/// Reads up to and including a zero terminator and drops the terminator; end of stream
		/// without one throws.
		/// </summary>
		private string ReadString(BinaryReader reader)
		{
			char c;
			string s = "";
			do
			{
				c = reader.ReadChar();
				s += c;
			}while(c != '\0');
			// remove \0
			s = s.Substring(0,s.Length - 1);
			return s;
		}

		/// <summary>
		/// Reads up to and including a newline and drops it; a preceding carriage return is kept in
		/// the result.
		/// </summary>
		private string ReadLine(BinaryReader reader)
		{
			char c;
			string s = "";
			do
			{
				c = reader.ReadChar();
				s += c;
			}while(c != '\n');
			// remove \n
			s = s.Substring(0,s.Length - 1);
			return s;
		}
		#endregion
		
		#region Properties

		/// <summary>
		/// Format info.
		/// </summary>
		/// <value>Format of the wav file.</value>
		public short Format
		{
			get
			{
				return format;
			}
		}
		
		/// <summary>
		/// Number of channels.
		/// </summary>
		/// <value>Specified number of channels</value>
		[CLSCompliant(false)]
		public ushort NumberOfChannels
		{
			get
			{
				return numberOfChannels;
			}
		}

		/// <summary>
		/// Sampling frequency.
		/// </summary>
		/// <value>Sampling frequency</value>
		[CLSCompliant(false)]
		public uint SamplingFrequency
		{
			get
			{
				return samplingFrequency;
			}
		}

		/// <summary>
		/// Bytes per second.
		/// </summary>
		/// <value>Number of bytes per second.</value>
		[CLSCompliant(false)]
		public uint BytesPerSecond
		{
			get
			{
				return bytesPerSecond;
			}
		}

		/// <summary>
		/// Block align.
		/// </summary>
		/// <value>Align block into chuncks.</value>
		[CLSCompliant(false)]
		public ushort BlockAlign
		{
			get
			{
				return blockAlign;
			}
		}

		/// <summary>
		/// Bits per sample.
		/// </summary>
		/// <value>Number of bits per sample.</value>
		[CLSCompliant(false)]
		public ushort BitsPerSample
		{
			get
			{
				return bitsPerSample;
			}
		}

		/// <summary>
		/// Number of samples per channel.
		/// </summary>
		/// <value>Number of Samples per channel.</value>
		[CLSCompliant(false)]
		public uint SamplesPerChannel
		{
			get
			{
				return samplesPerChannel;
			}
		}

		/// <summary>
		/// Start position of data.
		/// </summary>
		/// <value>Start position of data.</value>
		public long StartPositionOfData
		{
			get
			{
				return startPositionOfData;
			}
		}
		#endregion
	}
	#endregion
}
