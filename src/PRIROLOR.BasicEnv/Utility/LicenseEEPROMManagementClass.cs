using System;
using System.Collections;
using System.IO;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

namespace PRIROLOR.BasicEnv.Utility
{
	/// <summary>
	///	Management of 2532 EEPROM used for storing licenses.
	/// </summary>
	public class LicenseEEPROMManagementClass : IDisposable
	{
		//======================================================================================
		//======================================================================================
		#region Types

		/// <summary>
		///		State of a license on EEPROM.
		/// </summary>
		public enum LicenseEEPROMState
		{
			/// <summary>
			///		Is on EEPROM.
			/// </summary>
			MovedIn,
			/// <summary>
			///		Is not on EEPROM.
			/// </summary>
			MovedOut

		}

		/// <summary>
		///		Result of trying to move a license to/from EEPROM.
		/// </summary>
		public enum MovingResult
		{
			/// <summary>
			///		Moving succeeded.
			/// </summary>
			Succeeded,
			/// <summary>
			///		Could not communicate with memory.
			/// </summary>
			MemoryAccesFailure,
			/// <summary>
			///		Could not verify that the write has been done correctly.
			/// </summary>
			MemoryVerificationFailure,
			/// <summary>
			///		License has already been moved to EEPROM.
			/// </summary>
			AlreadyMovedIn,
			/// <summary>
			///		License has already been moved from EEPROM.
			/// </summary>
			AlreadyMovedOut,
			/// <summary>
			///		Invalid license
			/// </summary>
			UnknownError
		}

		/// <summary>
		///		Holds information about a license that has been moved to/from EEPROM.
		/// </summary>
		public struct MoveInfo
		{
			public string Application;
			public int Version;
			public LicenseEEPROMState State;
		}

		#endregion Types

		private const byte BlankValue = 0xFF;	// Value of an unused memory position

		private const byte MovedIn	= 0x01;		// A constant to indicate that a license has been moved in
		private const byte MovedOut = 0x02;		// A constant to indicate that a license has been moved out
		//======================================================================================
		//======================================================================================
		#region Disposable pattern

		private bool disposed = false;

		/// <summary>
		/// Public Dispose method
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize( this );
			Dispose( true );
		}

		/// <summary>
		/// Dispose method
		/// </summary>
		private void Dispose( bool disposing )
		{
			if( disposing && !disposed )
			{
				disposed = true;

				// Dropping the buffer makes ToString return an empty string afterwards. Commit
				// then allocates a new zeroed buffer before reading.
				if (memoryBuffer != null && memoryBuffer.Length > 0)
				{
					memoryBuffer = null;
				}
			}
		}
		#endregion Disposable pattern

		//======================================================================================
		//======================================================================================
		#region Constructor/Destructor

		private byte[]			memoryBuffer;
		ILicenseMemory			licenseMemory;

		private int				BufferSize;
		private int				StartAddress;

		/// <summary>
		///		Default constructor. Reads all licenses moved to EEPROM.
		/// </summary>
		public LicenseEEPROMManagementClass()
		{
			licenseMemory		= LicenseMemoryFactory.Create();
			BufferSize			= licenseMemory.BufferSize;
			StartAddress		= licenseMemory.StartAddress;

			memoryBuffer		= new byte[BufferSize];

			for( int i = 0 ; i < BufferSize ; i++ )
				memoryBuffer[i] = 0;

			lock( this )
			{
				try
				{
					if( memoryBuffer == null || memoryBuffer.Length != BufferSize )
					{
						memoryBuffer = new byte[BufferSize];

						for( int i = 0; i < BufferSize; i++ )
							memoryBuffer[i] = BlankValue;
					}

					int noOfChars			= BufferSize;
					bool success_memorRead	= false;
					bool freeResource		= false;

					#region EEPROM read
						// If Init fails the object is still constructed, with an empty list.
						if( !licenseMemory.Init() )
							return;

						unsafe
						{
							fixed( byte* sendBuffer = memoryBuffer )
							{
								// Up to 100 reads, each preceded by a 10 ms pause, so a dead
								// device blocks for about one second.
								int maxiumAttempts = 100;
								do
								{
									Thread.Sleep( 10 );
									maxiumAttempts--;
									success_memorRead = licenseMemory.ReadData( StartAddress, sendBuffer, ref noOfChars );

								}while( !success_memorRead && maxiumAttempts > 0 );

								// After a single attempt the counter is 99, so this traces only
								// when retries were needed. 100 minus the counter is the attempt
								// count.
								if( maxiumAttempts < 99 )
								{
									DebugPrint.Trace( "LicenseEEPROMManagementClass, LicenseEEPROMManagementClass(), No of. EEProm read attempt: "+(100-maxiumAttempts).ToString() );
								}

							}
							freeResource = licenseMemory.DeInit();

							#endregion EEPROM read

							if( success_memorRead )
							{
								// The list is filled only when the read succeeded, DeInit
								// succeeded and the full buffer arrived. Otherwise Count stays 0.
								if( freeResource && noOfChars == BufferSize )
								{
									ReadAllInfo();
								}
							}
						}
				}
				catch( System.Exception e )
				{
					string error_str = e.Message;
					error_str += " ";

					// The log goes to the working directory and replaces any earlier file. The
					// exception is not rethrown, so construction completes.
					StreamWriter sw = new StreamWriter("EEPROM.log");
					if( sw != null )
					{
						sw.WriteLine( e.Message );
						sw.WriteLine( e.InnerException );
						sw.WriteLine( e.StackTrace );
						sw.Close();
						sw = null;
					}
				}
			}
		}
		#endregion Constructor/Destructor

		//======================================================================================
		//======================================================================================
		#region Public methods
		/// <summary>
		///		Sets that a license has been moved in.
		/// </summary>
		/// <param name="app">Version for licens to be moved in. E.G. BZ4480</param>
		/// <param name="version">Number for the version E.G. 1.0 is 10</param>
		/// <returns>Result MovingResult</returns>
		public MovingResult MoveIn( string app, int version )
		{
			MovingResult result;

			// Locking on the instance serialises commits with Refresh and ToString on the same
			// object.
			lock( this )
			{
				result = Commit( app, version, true );
			}

			return( result );
		}

		/// <summary>
		///		Sets that a license has been moved out.
		/// </summary>
		/// <param name="app">Version for licens to be moved out. E.G. BZ4480</param>
		/// <param name="version">Number for the version E.G. 1.0 is 10</param>
		/// <returns>Result MovingResult</returns>
		public MovingResult MoveOut( string app, int version )
		{
			MovingResult result;

			lock( this )
			{
				result = Commit( app, version, false );
			}

			return( result );
		}

		/// <summary>
		///		Refreshes internal information about licenses moved to EEPROM.
		/// </summary>
		public void Refresh()
		{
			lock( this )
			{
				ReadAllInfo();
			}
		}
		#endregion Public methods

		//======================================================================================
		//======================================================================================
		#region Public properties'
		/// <summary>
		///		Returns a string showing the state of the memory.
		/// </summary>
		/// <returns>String representing the memory buffer.</returns>
		public override string ToString()
		{
			string result;

			lock( this )
			{
				if( memoryBuffer == null || memoryBuffer.Length != BufferSize )
					return( "" );

				result = "";
				string str = "";

				for( int i = 0 ; i < BufferSize ; i++ )
				{
					// Eight bytes per line, so each output line is one license slot.
					if( i % 8 == 0 && i > 0 )
						result += "\n";

					str = string.Format("{0:X}",memoryBuffer[i]);
					// "{0:X}" does not pad, so single-digit values get a leading zero.
					if( str.Length < 2 )
						str = "0" + str;

					result += str + " ";
				}
			}

			return( result );
		}

		/// <summary>
		///		Gets a specific element
		/// </summary>
		public MoveInfo this[int index]
		{ 
			get
			{ 
				if( movedLicenses == null )
					throw( new NullReferenceException() );

				int count = movedLicenses.Count;
				if( index >= count || index < 0 )
					throw( new System.ArgumentOutOfRangeException() );

				MoveInfo res = (MoveInfo) movedLicenses[index];

				return( res );
			}
		}

		/// <summary>
		///		Gets the number of moved licenses stored on EEPROM.
		/// </summary>
		public int Count
		{
			get
			{
				if( movedLicenses == null )
					return( 0 );

				return( movedLicenses.Count );
			}
		}
		#endregion Public properties

		//======================================================================================
		//======================================================================================
		#region Private methods
		/// <summary>
		///		Commits information about moved in/out licenses to EEPROM.
		/// </summary>
		/// <param name="app">Version for licens to be moved in. E.G. BZ4480</param>
		/// <param name="version">Number for the version E.G. 1.0 is 10</param>
		/// <param name="moveIn">True to move license in, false to move license out.</param>
		/// <returns>Result MovingResult</returns>
		private MovingResult Commit( string app, int version, bool moveIn )
		{
			MovingResult result = MovingResult.UnknownError;

			try
			{
				// The list is cleared first, so after any failed or early return Count is 0 until
				// Refresh or a later successful commit.
				movedLicenses.Clear();

				// Bad arguments are rejected before the memory is touched.
				if( app == null || app == "" || version < 0 )
				{
					DebugPrint.Trace( "LicenseEEPROMManagementClass, Commit(): "+MovingResult.UnknownError.ToString() );
					return( MovingResult.UnknownError );
				}

				if( memoryBuffer == null || memoryBuffer.Length != BufferSize )
					memoryBuffer = new byte[BufferSize];

				int noOfChars = BufferSize;
				result = MovingResult.MemoryAccesFailure;

				unsafe
				{
					fixed( byte* sendBuffer = memoryBuffer )
					{
						if( !licenseMemory.Init() )
						{
							DebugPrint.Trace( "LicenseEEPROMManagementClass, Commit(): "+MovingResult.MemoryAccesFailure.ToString() );
							return( MovingResult.MemoryAccesFailure );
						}
			
						bool success_memorRead = false; 
					
						int maxiumAttempts	= 100;
						do
						{
							Thread.Sleep( 10 );
							maxiumAttempts--;
							success_memorRead = licenseMemory.ReadData( StartAddress, sendBuffer, ref noOfChars );

						}while( !success_memorRead && maxiumAttempts > 0 );

						if( maxiumAttempts < 99 )
						{
							DebugPrint.Trace( "LicenseEEPROMManagementClass, Commit(), No of. EEProm read attempt: "+(100-maxiumAttempts).ToString() );
						}
						licenseMemory.DeInit();
					}

					// A short read aborts before anything is written back.
					if( noOfChars != BufferSize )
					{
						DebugPrint.Trace( "LicenseEEPROMManagementClass, Commit(): "+MovingResult.MemoryAccesFailure.ToString() );
						return( MovingResult.MemoryAccesFailure );
					}
					
					result = MovingResult.UnknownError;

					// Bytes 2 to 5 of the name are read as a decimal id, so "BZ4480" gives 4480 =
					// 0x1180, stored as high 0x11 and low 0x80. A name shorter than six characters
					// or with non-digits there throws, and the catch returns UnknownError.
					string idstr	= app.Substring(2,4);
					int id			= Convert.ToInt32( idstr, 10 );
					byte appHigh	= (byte) ((id & 0xFF00) >> 8);
					byte appLow		= (byte) (id & 0x00FF);
					int ver			= version;
					int state		= 0;				// Always 0. Could later on be used for max nof. applications pr. version.
					// Version sits in the high nibble, so version 10 gives 0xA0. The byte cast
					// keeps only eight bits, so versions 16 and up wrap, and 16 stores as 0x00.
					byte verstate	= (byte) ((ver<<4)+state);
					int newpos		= -1;
					bool found		= false;

					// Find index to position in memoryBuffer to hold license	
					for( int i = 0 ; i < BufferSize ; i+=8 )
					{
						// A match needs the id and the whole version/state byte. State is always
						// 0, so this compares id and version.
						if( memoryBuffer[i] == appHigh
						&&  memoryBuffer[i + 1] == appLow
						&&  memoryBuffer[i + 2] == verstate )
						{
							found = true;

							if( memoryBuffer[i+3] == MovedIn )
							{
								if( moveIn )
								{
									DebugPrint.Trace( "LicenseEEPROMManagementClass, Commit(): "+MovingResult.AlreadyMovedIn.ToString() );
									return( MovingResult.AlreadyMovedIn );
								}

								// A second move in the opposite direction erases the whole 8-byte
								// slot instead of flipping its state byte. Because found is set,
								// no new entry is written, so the license then has no record at
								// all.
								memoryBuffer[i  ] = BlankValue;
								memoryBuffer[i+1] = BlankValue;
								memoryBuffer[i+2] = BlankValue;
								memoryBuffer[i+3] = BlankValue;
								memoryBuffer[i+4] = BlankValue;
								memoryBuffer[i+5] = BlankValue;
								memoryBuffer[i+6] = BlankValue;
								memoryBuffer[i+7] = BlankValue;

								break;
							}
							else if( memoryBuffer[i+3] == MovedOut )
							{
								if( !moveIn )
								{
									DebugPrint.Trace( "LicenseEEPROMManagementClass, Commit(): "+MovingResult.AlreadyMovedOut.ToString() );
									return( MovingResult.AlreadyMovedOut );
								}

								memoryBuffer[i  ] = BlankValue;
								memoryBuffer[i+1] = BlankValue;
								memoryBuffer[i+2] = BlankValue;
								memoryBuffer[i+3] = BlankValue;
								memoryBuffer[i+4] = BlankValue;
								memoryBuffer[i+5] = BlankValue;
								memoryBuffer[i+6] = BlankValue;
								memoryBuffer[i+7] = BlankValue;

								break;
							}
							else	// Inconsistent with state. Should never happen.
							{
								DebugPrint.Trace( "LicenseEEPROMManagementClass, Commit(): "+MovingResult.UnknownError.ToString() );
								return( MovingResult.UnknownError );
							}
						}

						// The first free slot is remembered during the same scan, but it is only
						// used when no matching entry was found.
						if( newpos == -1 && memoryBuffer[i] == BlankValue && memoryBuffer[i+1] == BlankValue )
							newpos = i;
					}

					// With no free slot and no match, the buffer is written back unchanged and the
					// call still ends as Succeeded.
					if( !found && newpos != -1 )
					{
						memoryBuffer[newpos  ] = appHigh;
						memoryBuffer[newpos+1] = appLow;
						memoryBuffer[newpos+2] = (byte) ((ver<<4)+state);
						memoryBuffer[newpos+3] = moveIn ? (byte) MovedIn : (byte) MovedOut;
						memoryBuffer[newpos+4] = (byte) (0);
						memoryBuffer[newpos+5] = (byte) (0);
						memoryBuffer[newpos+6] = (byte) (0);

						// Xor to internal checksum
						byte xc = 0x00;
						for( int n = 0 ; n < 7 ; n++ )
							xc = (byte) ((int) xc ^ (int) memoryBuffer[newpos+n]);

						memoryBuffer[newpos+7] = xc;
					}
				}

				#region Write EEPROM
				// result is set before each stage so the catch reports the category of the stage
				// that threw.
				result = MovingResult.MemoryAccesFailure;
					unsafe
					{
						fixed( byte* recvBuffer = memoryBuffer )
						{
							if( !licenseMemory.Init() )
							{
								DebugPrint.Trace( "LicenseEEPROMManagementClass, Commit(): "+MovingResult.MemoryAccesFailure.ToString() );
								return( MovingResult.MemoryAccesFailure );
							}
					
							// The write is confirmed only by the read-back comparison below. It
							// shares one Init/DeInit session with the verify read.
							licenseMemory.WriteData( StartAddress, recvBuffer, BufferSize );
						}
					}
				#endregion Write EEPROM

				#region Verify
				{
					// The read-back goes to a separate buffer so memoryBuffer still holds the
					// intended content for the byte-by-byte compare.
					byte[] memoryCheckBuffer = new byte[BufferSize];
					result = MovingResult.MemoryAccesFailure;
					unsafe
					{
						fixed(byte *sendBuffer1 = memoryCheckBuffer)
						{
							bool success_memorRead = false; 
							int maxiumAttempts = 100;
							do
							{
								Thread.Sleep( 10 );
								maxiumAttempts--;
								// noOfChars still equals BufferSize here, because the earlier
								// check guaranteed it.
								success_memorRead = licenseMemory.ReadData( StartAddress, sendBuffer1, ref noOfChars );

							}while( !success_memorRead && maxiumAttempts > 0 );

							if( maxiumAttempts < 99 )
							{
								DebugPrint.Trace( "LicenseEEPROMManagementClass, Commit(), No of. EEProm read attempt: "+(100-maxiumAttempts).ToString() );
							}

							licenseMemory.DeInit();
						}

						if( noOfChars != BufferSize )
						{
							DebugPrint.Trace( "LicenseEEPROMManagementClass, Commit(): "+MovingResult.MemoryAccesFailure.ToString() );
							return( MovingResult.MemoryAccesFailure );
						}

						for( int n = 0 ; n < BufferSize ; n++ )
							if( memoryBuffer[n] != memoryCheckBuffer[n] )
							{
								memoryCheckBuffer = null;
								DebugPrint.Trace( "LicenseEEPROMManagementClass, Commit(): "+MovingResult.MemoryVerificationFailure.ToString() );
								return( MovingResult.MemoryVerificationFailure );
							}
						// The list is rebuilt only after the memory matches the buffer.
						ReadAllInfo();
					}
				}
				#endregion Verify
			}	
			catch
			{
				return( result );
			}
			return( MovingResult.Succeeded );
		}

		/// <summary>
		///		Scans memoryBuffer for stored licenses and builds a list for later user.
		/// </summary>
		private void ReadAllInfo()
		{
			movedLicenses.Clear();

			if( memoryBuffer == null || memoryBuffer.Length != BufferSize )
				return;

			byte checksum = 0x00;
			// MoveInfo is a struct, so each Add boxes a copy and reusing mlic does not alter
			// earlier entries.
			MoveInfo mlic = new MoveInfo();

			for( int i = 0 ; i < BufferSize ; i+=8 )
			{
				checksum = 0;

				// A slot counts as used when its first byte is not 0xFF. Commit, however, only
				// reuses slots whose first two bytes are both 0xFF.
				if( memoryBuffer[i] != BlankValue )
				{
					checksum = (byte) ( memoryBuffer[i] ^ memoryBuffer[i+1] ^
						memoryBuffer[i+2] ^ memoryBuffer[i+3] ^ memoryBuffer[i+4] ^ 
						memoryBuffer[i+5] ^ memoryBuffer[i+6] );

					// A checksum mismatch ends the scan. Slots after the bad one are not listed,
					// while earlier ones stay in the list.
					if( (checksum & 0xFF) != memoryBuffer[i+7] )
						return;

					// Only the numeric id is stored, so the name is rebuilt with a fixed "BZ"
					// prefix. 0x11, 0x80 gives "BZ4480".
					mlic.Application = "BZ" + (((int) memoryBuffer[i] << 8) + memoryBuffer[i+1]);
					mlic.Version = memoryBuffer[i+2]>>4;
					// Any state byte other than MovedIn is reported as MovedOut.
					mlic.State = memoryBuffer[i+3] == MovedIn ? LicenseEEPROMState.MovedIn : LicenseEEPROMState.MovedOut;

					movedLicenses.Add( mlic );
				}
			}
		}

		#endregion Private methods

		//======================================================================================
		//======================================================================================
		#region Member variables

		// Holds all licenses moved in. If no element, there are no licenses moved in.
		readonly ArrayList movedLicenses = new ArrayList();

		#endregion Member variables
	}
}
