using System;
using System.Runtime.InteropServices; 
using System.IO;

namespace PInvokeLibrary
{
	/// <summary>
	/// Summary description for Wave.
	/// </summary>
	public class Wave
	{

		/// <summary>
		/// As a signed 32-bit value this is -1.
		/// </summary>
		public const uint WAVE_MAPPER				= 0xFFFFFFFF;
		public const uint CALLBACK_WINDOW			= 0x00010000;    /* dwCallback is a HWND */
		private const int WAVERR_BASE				= 32;
		private const int MMSYSERR_BASE				= 0;
		public enum MMSYSERR : int
		{
			NOERROR      = 0,                    /* no error */
			ERROR        = (NOERROR + 1),        /* unspecified error */
			BADDEVICEID  = (NOERROR + 2),        /* device ID out of range */
			NOTENABLED   = (NOERROR + 3),        /* driver failed enable */
			ALLOCATED    = (NOERROR + 4),        /* device already allocated */
			INVALHANDLE  = (NOERROR + 5),        /* device handle is invalid */
			NODRIVER     = (NOERROR + 6),        /* no device driver present */
			NOMEM        = (NOERROR + 7),        /* memory allocation error */
			NOTSUPPORTED = (NOERROR + 8),        /* function isn't supported */
			BADERRNUM    = (NOERROR + 9),        /* error value out of range */
			INVALFLAG    = (NOERROR + 10),       /* invalid flag passed */
			INVALPARAM   = (NOERROR + 11),       /* invalid parameter passed */
			HANDLEBUSY   = (NOERROR + 12),       /* handle being used */
			/* simultaneously on another */
			/* thread (eg callback) */
			INVALIDALIAS  = (NOERROR + 13),       /* specified alias not found */
			BADDB         = (NOERROR + 14),       /* bad registry database */
			KEYNOTFOUND   = (NOERROR + 15),       /* registry key not found */
			READERROR     = (NOERROR + 16),       /* registry read error */
			WRITEERROR    = (NOERROR + 17),       /* registry write error */
			DELETEERROR   = (NOERROR + 18),       /* registry delete error */
			VALNOTFOUND   = (NOERROR + 19),       /* registry value not found */
			NODRIVERCB    = (NOERROR + 20),       /* driver does not call DriverCallback */
			/// <summary>
			/// LASTERROR shares the value 20 with NODRIVERCB, so turning 20 back into a name may
			/// give either one.
			/// </summary>
			LASTERROR	  = (NOERROR + 20)        /* last error in range */
		}

		private enum WAVERR : int
		{
			NONE        = 0,
			/// <summary>
			/// Wave errors start at WAVERR_BASE, 32, so BADFORMAT is 32 and the values do not
			/// overlap MMSYSERR's range of 0 to 20.
			/// </summary>
			BADFORMAT	= (WAVERR.NONE + 32),    /* unsupported wave format */
			STILLPLAYING = (WAVERR.NONE + 33),    /* still something playing */
			UNPREPARED	= (WAVERR.NONE + 34),    /* header not prepared */
			SYNC		= (WAVERR.NONE + 35),    /* device is synchronous */
			LASTERROR	= (WAVERR.NONE + 35)     /* last error in range */
		}

		/**
		 * WAVEFORMATEX
		 * 
		 * http://msdn.microsoft.com/library/default.asp?url=/library/en-us/multimed/htm/_win32_waveformatex.asp
		 * 
		 * typedef struct { 
		 * WORD    wFormatTag; 
		 * WORD    nChannels; 
		 * DWORD   nSamplesPerSec; 
		 * DWORD   nAvgBytesPerSec; 
		 * WORD    nBlockAlign; 
		 * WORD    wBitsPerSample; 
		 * WORD    cbSize; 
		 * } WAVEFORMATEX, *PWAVEFORMATEX; 
		 */
		public class WAVEFORMATEX
		{
			/// <summary>
			/// The offsets assume the 44-byte canonical WAV header. A 12-byte RIFF header plus the
			/// 8-byte id and size of the format chunk put the format tag at 0x14, and sample data
			/// starts at 0x2C.
			/// </summary>
			protected const int WF_OFFSET_FORMATTAG = 0x14;
			protected const int WF_OFFSET_CHANNELS = 0x16;
			protected const int WF_OFFSET_SAMPLESPERSEC = 0x18;
			protected const int WF_OFFSET_AVGBYTESPERSEC = 0x1C;
			protected const int WF_OFFSET_BLOCKALIGN = 0x20;
			protected const int WF_OFFSET_BITSPERSAMPLE = 0x22;
			public const int WF_OFFSET_DATA = 0x2C;

			public ushort wFormatTag;
			public ushort nChannels;
			public UInt32 nSamplesPerSec;
			public UInt32 nAvgBytesPerSec;
			public ushort nBlockAlign;
			public ushort wBitsPerSample;

			public void SeekTo(Stream fs)
			{
				fs.Seek(WF_OFFSET_FORMATTAG, SeekOrigin.Begin);
			}
			public void Skip(Stream fs)
			{
				fs.Seek(WF_OFFSET_DATA, SeekOrigin.Begin);
			}
			/// <summary>
			/// Reads 16 bytes of format fields from the current position, then 8 more, which in the
			/// canonical layout are the data chunk id and size. Starting at 0x14, this ends at 0x14
			/// + 24 = 0x2C. It assumes a 16-byte format chunk.
			/// </summary>
			public void Read(BinaryReader rdr)
			{
				wFormatTag = rdr.ReadUInt16();
				nChannels = rdr.ReadUInt16();
				nSamplesPerSec = rdr.ReadUInt32();
				nAvgBytesPerSec = rdr.ReadUInt32();
				nBlockAlign = rdr.ReadUInt16();
				wBitsPerSample = rdr.ReadUInt16();
				rdr.ReadUInt32();
				rdr.ReadUInt32();
			}
		}


		public const uint WAVE_INVALIDFORMAT = 0x00000000;       /* invalid format */
		public const uint WAVE_FORMAT_1M08 = 0x00000001;       /* 11.025 kHz, Mono,   8-bit  */
		public const uint WAVE_FORMAT_1S08 = 0x00000002;       /* 11.025 kHz, Stereo, 8-bit  */
		public const uint WAVE_FORMAT_1M16 = 0x00000004;       /* 11.025 kHz, Mono,   16-bit */
		public const uint WAVE_FORMAT_1S16 = 0x00000008;       /* 11.025 kHz, Stereo, 16-bit */
		public const uint WAVE_FORMAT_2M08 = 0x00000010;       /* 22.05  kHz, Mono,   8-bit  */
		public const uint WAVE_FORMAT_2S08 = 0x00000020;       /* 22.05  kHz, Stereo, 8-bit  */
		public const uint WAVE_FORMAT_2M16 = 0x00000040;       /* 22.05  kHz, Mono,   16-bit */
		public const uint WAVE_FORMAT_2S16 = 0x00000080;       /* 22.05  kHz, Stereo, 16-bit */
		public const uint WAVE_FORMAT_4M08 = 0x00000100;       /* 44.1   kHz, Mono,   8-bit  */
		public const uint WAVE_FORMAT_4S08 = 0x00000200;       /* 44.1   kHz, Stereo, 8-bit  */
		public const uint WAVE_FORMAT_4M16 = 0x00000400;       /* 44.1   kHz, Mono,   16-bit */
		public const uint WAVE_FORMAT_4S16 = 0x00000800;       /* 44.1   kHz, Stereo, 16-bit */


		/**
		 * WAVEHDR
		 * 
		 * http://msdn.microsoft.com/library/default.asp?url=/library/en-us/multimed/htm/_win32_wavehdr.asp
		 * 
		 * typedef struct wavehdr_tag {
		 * LPSTR       lpData;                 // pointer to locked data block 
		 * DWORD       dwBufferLength;         // length of data buffer 
		 * DWORD       dwBytesRecorded;        // used for input only 
		 * DWORD       dwUser;                 // for client's use 
		 * DWORD       dwFlags;                // assorted flags (see defines) 
		 * DWORD       dwLoops;                // loop control counter 
		 * struct wavehdr_tag * lpNext;        // reserved for driver 
		 * DWORD       reserved;                // reserved for driver 
		 * } WAVEHDR, *PWAVEHDR, NEAR *NPWAVEHDR, FAR *LPWAVEHDR;
		 */

		public class WAVEHDR : IDisposable
		{
		// WAVEHDR: lpData
		public IntPtr lpData = IntPtr.Zero;			// pointer to locked data block 
		// WAVEHDR: dwBufferLength
		public uint   dwBufferLength = 0;        // length of data buffer 
		// WAVEHDR: dwBytesRecorded
		public uint   dwBytesRecorded = 0;       // used for input only 
		// WAVEHDR: dwUser
		public uint   dwUser = 0;                // for client's use 
		// WAVEHDR: dwFlags
		public uint   dwFlags = 0;               // assorted flags (see defines)
		
		/// <summary>
		/// These are bits within dwFlags.
		/// </summary>
		public const int WHDR_DONE = 0x00000001;       // set if this header has been done 
		public const int WHDR_PREPARED = 0x00000002;       // set if this header has been prepared 
		public const int WHDR_BEGINLOOP = 0x00000004;       // loop start block 
		public const int WHDR_ENDLOOP = 0x00000008;       // loop end block 
		public const int WHDR_INQUEUE = 0x00000010;       // reserved for driver 
		public const int WAVE_FORMAT_PCM = 1;

		// WAVEHDR: dwLoops
		public uint   dwLoops = 0;               // loop control counter 
		public IntPtr lpNext = IntPtr.Zero;       // reserved for driver 
		public uint   reserved = 0;               // reserved for driver


		/// <summary>
		/// Read data from the PCM block in the file into our wave header structure.
		/// Length will be adjusted so that is a multiple of the align parameter.
		/// </summary>
		/// <param name="rdr">The stream to read from</param>
		/// <param name="readLength">Chunk size/length of data in the PCM block.</param>
		/// <param name="align">Data will be aligned to this value</param>
		public MMSYSERR Read( BinaryReader rdr, UInt32 readLength, int align)
		{
			UInt32 nLength = readLength;

			// Some soundcards require that this alignment is correct
			if((nLength % align) != 0)
			{
				nLength += (UInt32)(align - (nLength % align));
			}

			if(lpData != IntPtr.Zero && dwBufferLength < nLength)
			{
				Memory.LocalFree(lpData);
				lpData = IntPtr.Zero;
			}
			// Save address of block size field so it can be re-written later
			dwBufferLength = nLength;

			// Read in wav data
			byte[] pwaveData = new byte[readLength];
			rdr.Read(pwaveData, 0, pwaveData.Length);

			// Convert to external memory buffer
			if(lpData == IntPtr.Zero)
			{
				lpData = Memory.LocalAlloc(0, nLength);
			}
			if(lpData == IntPtr.Zero)
			{
				return MMSYSERR.NOMEM;
			}
			Marshal.Copy(pwaveData, 0, lpData, pwaveData.Length);
			return MMSYSERR.NOERROR;
		}

		/// <summary>
		/// Array.Length must not exceed Length. dwBufferLength reports Length however many bytes
		/// were copied.
		/// </summary>
		public MMSYSERR Fill(Byte[] Array, uint Length)
		{
			if(lpData != IntPtr.Zero && dwBufferLength < Length)
			{
				Memory.LocalFree(lpData);
				lpData = IntPtr.Zero;
			}
			dwBufferLength = Length;
			if(lpData == IntPtr.Zero)
			{
				lpData = Memory.LocalAlloc(0, Length);
				if(lpData == IntPtr.Zero)
				{
					return MMSYSERR.NOMEM;
				}
			}
			Marshal.Copy(Array, 0, lpData, Array.Length);
			return MMSYSERR.NOERROR;
		}

		public MMSYSERR Init(uint bufferLength, bool init)
		{
			// Deallocate
			if(lpData != IntPtr.Zero && dwBufferLength < bufferLength)
			{
				Memory.LocalFree(lpData);
				lpData = IntPtr.Zero;
			}
			// Allocate
			if(lpData == IntPtr.Zero)
			{
				lpData = Memory.LocalAlloc(0, bufferLength);
			}
			// dwBufferLength is set even when allocation fails, and NOMEM is returned.
			dwBufferLength = bufferLength;
			if(lpData == IntPtr.Zero)
			{
				return MMSYSERR.NOMEM;
			}
			if(init == true)
			{
				// With init true, the first bufferLength bytes are zeroed one at a time.
				for(int idx = 0; idx < bufferLength; idx++)
				{
					Marshal.WriteByte(lpData, idx, 0);
				}
			}
			return MMSYSERR.NOERROR;
		}

		/// <summary>
		/// Frees the block allocated by Read, Fill or Init.
		/// </summary>
		public void Dispose()
		{
			if(lpData != IntPtr.Zero)
			{
				Memory.LocalFree(lpData);
			}
		}
		}
	}
}
