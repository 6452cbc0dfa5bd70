/*
 * Reads transducer identification data from nodes reached through the setup interface. Each
 * command is built as hex text, TxRxuLan prefixes it with its byte count and sends it through
 * TransparentData, and replies come back as hex text to be parsed. Raw memory pages are read into
 * a RawBufType and checked with a per-page byte sum. RawBuffer2Buffer then unpacks them into one
 * contiguous byte array and a bit array, which Bits2Val reads as bit fields with the lowest bit
 * first. The nodeFamily field must be set before reading because it decides the page count, and
 * Dispose drops the interface reference.
 */
using System;
using PRIROLOR.BasicEnv.Hardware;
using System.Text;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Summary description for Teds.
	/// </summary>
	internal class Teds : IDisposable
	{
		/// <summary>
		/// Holds the unpacked payload: BByte holds the data bytes left after page headers and any
		/// skipped prefix, and BBit holds eight entries per byte. NoOfBytes counts how many of
		/// those bytes are valid.
		/// </summary>
		protected struct BufferType 
		{
			public byte[] BByte;
			public bool[]	BBit;
			public int NoOfBytes;
			public string ID;
			public bool BetaIEEE09;
			public BufStates State;

			public BufferType(int BByteSize, int BBitSize)
			{
				BByte = new byte[BByteSize];
				BBit = new bool[BBitSize];
				NoOfBytes = 0;
				ID = "";
				BetaIEEE09 = false;
				// NoEOD is only the initial value, because RawBuffer2Buffer overwrites State with
				// Read or CRCError.
				State = BufStates.NoEOD;
			}
		}

		/// <summary>
		/// Raw page image exactly as read from the node. CRCOK starts true and Read starts false
		/// until a reader and CheckCRC256 update them.
		/// </summary>
		protected struct RawBufType
		{
			public string ID;
			public int NoOfPages;
			public int PageSize;
			public bool CRCOK;
			public bool Read;
			public byte[] Bytes;

			public RawBufType(int BytesSize)
			{
				ID = "";
				NoOfPages = 0;
				PageSize = 0;
				CRCOK = true;
				Read = false;
				Bytes = new byte[BytesSize];
			}
		}

		protected enum BufStates {NotRead,ReadError,Read,CRCError,Virgin,NotDS2430, NoEOD};
		protected enum Manufacurer {Unknown = 0,BK = 17};
		protected enum NodeFamily {DSNone = 0,DS2430 = 1,DS2406 = 2};
		protected const int DS2406UsedPages = 4;
		protected const int DS2430UsedPages = 1;
		private IFrontendWrapper setupInterface;
		protected NodeFamily nodeFamily;
		protected int noOfIDs;
		private bool disposed = false;

		//uLan parameters
		public Teds(IFrontendWrapper setupInterface)
		{
			this.setupInterface = setupInterface;
			nodeFamily = NodeFamily.DSNone;
			noOfIDs = 0;
			
		}

		/// <summary>
		/// Sums 2^i for each set bit from startPos upward, so bits true, false, true give 1 + 4 =
		/// 5.
		/// </summary>
		protected long Bits2Val(BufferType bitBuf, int startPos, int noOfBits)
		{
			int i;
			long returnVal = 0;
			long fac = 1;

			for (i=0;i<noOfBits;i++)
			{
				if (bitBuf.BBit[startPos+i])
					returnVal+=fac;
				fac*=2;
			}
			return returnVal;

		}

		protected void BufferByte2Bits(ref BufferType bitByteBuf)
		{
			int i;

			for (i=0;i<bitByteBuf.NoOfBytes;i++)
			{
				// Entry i*8+k holds bit k of byte i, with bit 0 as the least significant bit. This
				// is the order Bits2Val expects, so BBit needs at least NoOfBytes*8 entries.
				bitByteBuf.BBit[i*8] = (bitByteBuf.BByte[i] & 0x01) > 0;
				bitByteBuf.BBit[i*8+1] = (bitByteBuf.BByte[i] & 0x02) > 0;
				bitByteBuf.BBit[i*8+2] = (bitByteBuf.BByte[i] & 0x04) > 0;
				bitByteBuf.BBit[i*8+3] = (bitByteBuf.BByte[i] & 0x08) > 0;
				bitByteBuf.BBit[i*8+4] = (bitByteBuf.BByte[i] & 0x10) > 0;
				bitByteBuf.BBit[i*8+5] = (bitByteBuf.BByte[i] & 0x20) > 0;
				bitByteBuf.BBit[i*8+6] = (bitByteBuf.BByte[i] & 0x40) > 0;
				bitByteBuf.BBit[i*8+7] = (bitByteBuf.BByte[i] & 0x80) > 0;
			}
		}

		// Setup switch
		protected void UpdateSwitch(string ID, int ChannelA, int ChannelB)
		{
			// Setup switch states setup if channels can be switched. Refer to table below
			int[,] setupSwitchState = {{0x07, 0x47}, {0x27, 0x67}};
			//											ChB		ChB
			//											|		|
			//									ChA ---0x07	  0x47
			//									ChA ---0x27   0x67
	 
			if (uLanSelectNodeAccess( ID ))
			{					
				// ChannelA and ChannelB index the 2x2 table and must each be 0 or 1. The chosen
				// state byte is inserted as two hex digits, and the command is sent only after the
				// node has been selected.
				string theString = "0A0507550700" + Hex2Str(setupSwitchState[ChannelA, ChannelB]) + "8085";
				TxRxuLan(theString);				
			}
		}

		// CRC Check
		protected void CheckCRC256(ref RawBufType rawBuf)
		{
			byte CRC;

            int pageNo, byteNo;
			rawBuf.CRCOK = true;
			// A page passes when the sum of its PageSize bytes wraps to 0 modulo 256, since the
			// byte addition wraps. The first page that fails sets CRCOK false and ends the scan.
			for (pageNo=0;pageNo<rawBuf.NoOfPages;pageNo++)
			{
				CRC=0;
				for (byteNo=pageNo*rawBuf.PageSize;byteNo < pageNo*rawBuf.PageSize + rawBuf.PageSize; byteNo++)
				{
					CRC += rawBuf.Bytes[byteNo];
				}
				if (CRC != 0)
				{
					rawBuf.CRCOK=false;
					return;
				}
			}
		}

		// set size to be used in Intf data buffer
		protected void SetRawBufferSize(ref BufferType bitByteBuf, ref RawBufType rawBuf)
		{
			if (nodeFamily == NodeFamily.DS2430)
			{
				rawBuf.NoOfPages = 1;
			}
			else
			{
				rawBuf.NoOfPages = 4;
			}

			rawBuf.PageSize = 32;

				// Every page loses its first byte, and the beta 0.9 layout loses 8 more. For
				// example, 4 pages give 128 - 4 = 124 bytes, or 116 in beta layout, and 1 page
				// gives 31 or 23.
				if (bitByteBuf.BetaIEEE09)
					bitByteBuf.NoOfBytes = rawBuf.NoOfPages * 32 - 8 - rawBuf.NoOfPages;
				else
					bitByteBuf.NoOfBytes = rawBuf.NoOfPages * 32 - rawBuf.NoOfPages;

		}

		protected void RawBuffer2Buffer( ref RawBufType rawBuf, ref BufferType bitByteBuf)
		{
			int bufByteNo,rawByteNo;
            int rawByteStartPos;

			bitByteBuf.State = BufStates.Read;
    
			// State already starts as Read, so a failed sum check is the only way this method
			// changes it.
			CheckCRC256(ref rawBuf);
			if (!rawBuf.CRCOK) bitByteBuf.State = BufStates.CRCError;
    
			switch (nodeFamily)
			{
				case NodeFamily.DS2406:
					//Try and Catch Transducer ID over beta version 0.9
					bitByteBuf.BetaIEEE09 = true;
					// Nodes of the DS2406 family are always treated as using the beta layout, with
					// data starting at raw byte 9.
					rawByteStartPos = 9;
					break;
				default: //DSNone,DS2430
					// Test for old beta version (0.9)
					bool befor09 = true;
					// The beta layout is detected when raw bytes 1 to 8 are all 255; data then
					// starts at byte 9, and otherwise at byte 1.
					for (bufByteNo=1;bufByteNo<9;bufByteNo++)
					{
						if (rawBuf.Bytes[bufByteNo] < 255) 
							befor09 = false;
					}
					
					bitByteBuf.BetaIEEE09 = befor09;
					rawByteStartPos = (befor09 ? 9 : 1);
					break;

			}

			// This call must come after the beta decision, because NoOfBytes depends on
			// BetaIEEE09.
			SetRawBufferSize(ref bitByteBuf, ref rawBuf);

			//Test for 32 byte pages. Two bytes at the start of page 1 is CRC
			bufByteNo=1;
			rawByteNo=0;
         
			// Copies the data page by page and skips byte 0 of every page: after position 31 it
			// moves to position 1 of the next page. For example, with a start of 9, raw bytes
			// 9..31 fill entries 0..22, and page 1 byte 1 fills entry 23.
			for (bufByteNo=0;bufByteNo<bitByteBuf.NoOfBytes;bufByteNo++)
			{
				bitByteBuf.BByte[bufByteNo] = 
					rawBuf.Bytes[rawByteNo * rawBuf.PageSize + rawByteStartPos];
				if (rawByteStartPos == rawBuf.PageSize - 1) 
				{
					rawByteStartPos=1;
					rawByteNo++;
				}
				else
				{
					rawByteStartPos++;
				}
			}

			bitByteBuf.ID = rawBuf.ID;
			// The bits are built last so that BBit matches the final BByte contents.
			BufferByte2Bits(ref bitByteBuf);
		}

		/// <summary>
		/// Decodes a 5-bit character code: 1..26 become 'A'..'Z' through char5 + 0x40, 27 to 30
		/// become the listed special characters, 0 becomes an empty string, and 31 becomes "$".
		/// </summary>
		protected string Chr5ToAscii(int char5)
		{
			string theString="";
			if (char5 == 0) theString ="";
			else
				if (char5 >= 1 && char5 <= 26) theString += (char)(char5+0x40);
				else if (char5 == 27) theString ="Æ";
				else if (char5 == 28) theString ="Ø";
				else if (char5 == 29) theString ="Å";
				else if (char5 == 30) theString ="&";
				else theString ="$";
			return theString;
		}

		protected byte Byte0_255(int value)
		{
			if (value >= 0 && value < 256)
			{
				return (byte)value;
			}
			else
			{
				// Out-of-range values are clamped to the nearest limit, 0 or 255, rather than
				// wrapped.
				return (byte)(value > 255 ? 255 : 0);
			}
		}

		protected string TxRxuLan( string txStr)
		{
			string rxStr;
			// The prefix is the byte count, at two hex characters per byte; for example, a
			// 10-character command gets "05" prepended. The reply is returned exactly as received.
			string lengthStr = Hex2Str(txStr.Length / 2);
			txStr = lengthStr + txStr;
			setupInterface.TransparentData(txStr, out rxStr);
			return rxStr;
		}

		protected string Hex2Str( int decValue )
		{
			string theString;
			// Formats the value as lowercase hex padded to at least two digits: 5 gives "05" and
			// 200 gives "c8". Values above 0xff give more digits.
			if (decValue <= 0x0f)
			{
				theString = "0";
				theString += Convert.ToString(decValue, 16);
			}
			else
			{
				theString = Convert.ToString(decValue, 16);
			}

			return theString;
		}

		protected void uLanHoldLine(int MS)
		{
			string MSStr="",theString="";
			// Only the listed durations select a code, with every value of 32 or less sharing one
			// code and any other value sending "00". The reply is not used.
			if (MS <= 32) MSStr = "80";
			else if (MS == 64) MSStr = "81";
			else if (MS == 128) MSStr = "82";
			else if (MS == 512) MSStr = "83";
			else if (MS == 1024) MSStr = "84";
			else MSStr = "00";
			theString = "03010B";
			theString += MSStr;
			theString += "030085";
			string rxStr = TxRxuLan(theString);
		}

		protected void HexString2Buffer(string hexLine, int fromDigit, byte[] bufByte, int fromByte, int toByte)
		{
			byte[] charArray = Encoding.UTF8.GetBytes(hexLine);
			// Takes two hex characters per byte, starting at character fromDigit, and fills
			// bufByte from fromByte to toByte inclusive. Convert.ToByte throws on non-hex text,
			// and the indexing throws if the reply is too short.
			for (int i=fromByte;i<=toByte;i++)
			{
				string si = "";
				si += (char)charArray[(i-fromByte)*2 + fromDigit];
				si += (char)charArray[(i-fromByte)*2 + fromDigit+1];
				bufByte[i] = Convert.ToByte(si,16);
			}
		}

		protected void uLanTouchBuffer(ref RawBufType rawBuf, int fromByte, int toByte)
		{
			string theString;

			// A range of up to 251 bytes is read with one command, and its data starts at reply
			// character 6. Larger ranges are split into 41-byte chunks read recursively, with the
			// last chunk cut at toByte; for example, 0..300 is read as 0..40, 41..81 and so on up
			// to 287..300.
			if (toByte - fromByte <= 250)
			{
				theString = "0A01";
				theString += Hex2Str(toByte - fromByte + 1);
				theString += "85";

				string rxStr = TxRxuLan(theString);
				HexString2Buffer(rxStr, 6, rawBuf.Bytes, fromByte, toByte);
			}
			else
			{
				int i=fromByte;
				int j=i+40;
				while (j >= i)
				{
					uLanTouchBuffer(ref rawBuf,i,j);
					i=j+1;
					j=i+40;
					if (j > toByte) j=toByte;
				}
			}
		}

		protected int uLanTouchByte(int outByte)
		{
			string theString="0A0201";
			theString += Hex2Str(outByte) + "85";
			
			string rxStr = TxRxuLan(theString);
            

			byte[] charArray = Encoding.UTF8.GetBytes(rxStr);
			// The last two hex characters of the reply become the returned byte, and an empty
			// reply yields 0.
			if (rxStr.Length > 0)
			{
				string si="";
				si += (char)charArray[rxStr.Length-2];
				si += (char)charArray[rxStr.Length-1];
				return Byte0_255(Convert.ToUInt16(si,16));
			}
			else return 0;
		}

		protected string Buffer2HexString(byte[] bufByte, int fromByte, int toByte)
		{
			string theString = "";
			for (int i=fromByte;i<=toByte;i++)
			{
				theString+=Hex2Str(bufByte[i]);
			}
			return theString;
		}

		/// <summary>
		/// Returns true only when search starts exactly at index. A string shorter than index gives
		/// false before IndexOf could throw.
		/// </summary>
		protected bool FindInString( string str, int index, string search)
		{
			if (str.Length < index) 
				return false;
			if (str.IndexOf(search, index) == index) 
				return true;
            return false;
		}


		protected bool uLanSelectNodeAccess( string nodeID)
		{
			string theString = "0008";
			theString+=nodeID;
			theString+="8285";
			string rxStr = TxRxuLan(theString);
			// Selection counts as successful only when "8200" appears at reply character 2.
			if (FindInString(rxStr, 2,"8200")) return true;
            return false;
		}
        #region Implement IDisposable
        // Implement IDisposable.
        public virtual void Dispose()
        {
            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
            
            // Dispose of the managed resources
            Dispose(true);
        }
        
        /// <summary>
        /// Only the disposing path clears setupInterface, and the disposed flag makes repeated
        /// calls skip the clearing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                // Check to see if Dispose has already been called.
                if(!this.disposed)
                {
                    // Dispose managed resources.
                    setupInterface = null;
                }
                
                // Disposing has been done.
                disposed = true;
                
            }
        }
        #endregion

	}
}
