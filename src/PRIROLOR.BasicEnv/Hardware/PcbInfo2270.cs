/*
 * Copies one board's information block from the uLan driver into a managed struct once, in the
 * constructor, and serves every property from that copy. Integer fields are returned as they are,
 * except that Status is cast to PcbInfoStatus and ProgrammingDate is turned into a date. Fixed
 * byte runs become a part number string, a supplier ID string and a 32-byte array.
 * PcbInfoCollection builds instances between Init2270ulan and DeInit2270ulan. Because the data is
 * copied here, the object stays readable after that closing call.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.BasicEnv.Hardware
{
	class PcbInfo2270 : IPcbInfo
  {
    /// <summary>
    /// Sequential layout makes PtrToStructure map fields onto the native block in declaration
    /// order. Adding, removing or reordering fields shifts every later value. The byte runs
    /// partNo..c8, supplierID..c12 and _raw..c44 are read as 8, 4 and 32 consecutive bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct RawPcbInfo
    {
      public int status;
      public int manufacturer;
      public Byte partNo;
      public Byte c2;
      public Byte c3;
      public Byte c4;
      public Byte c5;
      public Byte c6;
      public Byte c7;
      public Byte c8;
      public int versionNoPcb;
      public int versionNoMount;
      public int programmingDate;
      public int oraclePONo;
      public int oraclePORelease;
      public Byte supplierID;
      public Byte c10;
      public Byte c11;
      public Byte c12;
      public int supplierBatch;
      public int uniquePcbNo;
      public Byte _raw;
      public Byte c14;
      public Byte c15;
      public Byte c16;
      public Byte c17;
      public Byte c18;
      public Byte c19;
      public Byte c20;
      public Byte c21;
      public Byte c22;
      public Byte c23;
      public Byte c24;
      public Byte c25;
      public Byte c26;
      public Byte c27;
      public Byte c28;
      public Byte c29;
      public Byte c30;
      public Byte c31;
      public Byte c32;
      public Byte c33;
      public Byte c34;
      public Byte c35;
      public Byte c36;
      public Byte c37;
      public Byte c38;
      public Byte c39;
      public Byte c40;
      public Byte c41;
      public Byte c42;
      public Byte c43;
      public Byte c44;
    }

    [DllImport("uLan2270Driver.dll", SetLastError=true)]
    private static extern IntPtr GetPcbInformation(Pcb id);

		private RawPcbInfo _pcbInfo;

		public PcbInfo2270(Pcb pcb)
		{
			IntPtr pPcbInfo = GetPcbInformation(pcb);
			// _pcbInfo.GetType() works here on the struct's default value and only supplies the
			// target type for the copy.
			_pcbInfo = (RawPcbInfo)Marshal.PtrToStructure(pPcbInfo, _pcbInfo.GetType());
		}

		private PcbInfo2270() {}

		public PcbInfoStatus Status
		{
			get {return (PcbInfoStatus)_pcbInfo.status;}
		}

		public int Manufacturer
		{
			get {return _pcbInfo.manufacturer;}
		}

		public string PartNo
		{
			get
			{
				Char[] str = new char[8];
				// Convert.ToChar on a byte gives the character with that code, so each byte
				// becomes one char of the same value.
				str[0] = Convert.ToChar(_pcbInfo.partNo);
				str[1] = Convert.ToChar(_pcbInfo.c2);
				str[2] = Convert.ToChar(_pcbInfo.c3);
				str[3] = Convert.ToChar(_pcbInfo.c4);
				str[4] = Convert.ToChar(_pcbInfo.c5);
				str[5] = Convert.ToChar(_pcbInfo.c6);
				str[6] = Convert.ToChar(_pcbInfo.c7);
				str[7] = Convert.ToChar(_pcbInfo.c8);

				string stringUnnormalized = new String(str);

				// The string ends at the first NUL. For example, bytes 'A','B',0,... give "AB",
				// and eight non-NUL bytes give all eight characters.
				int firstUnwantedChar = stringUnnormalized.IndexOf('\0');
				if (firstUnwantedChar < 0)
				{
					return stringUnnormalized;
				}
				return stringUnnormalized.Substring(0, firstUnwantedChar);
			}
		}

		public int VersionNoPcb
		{
			get {return _pcbInfo.versionNoPcb;}
		}
 
		public int VersionNoMount
		{
			get {return _pcbInfo.versionNoMount;}
		}

		public DateTime ProgrammingDate
		{
			get
			{
				// programmingDate counts days from 1 January 1998. For example, 365 gives 1
				// January 1999, and a negative count gives a date before 1998.
				DateTime dateRef = new DateTime(1998, 1, 1);
				return dateRef.AddDays(_pcbInfo.programmingDate);
			}
		}

		public int OraclePONo
		{
			get {return _pcbInfo.oraclePONo;}
		}

		public int OraclePORelease
		{
			get {return _pcbInfo.oraclePORelease;}
		}

		public string SupplierID
		{
			get
			{
				Char[] str = new char[4];
				str[0] = Convert.ToChar(_pcbInfo.supplierID);
				str[1] = Convert.ToChar(_pcbInfo.c10);
				str[2] = Convert.ToChar(_pcbInfo.c11);
				str[3] = Convert.ToChar(_pcbInfo.c12);

				string stringUnnormalized = new String(str);

				// As in PartNo, the text is cut at the first NUL, so bytes 'X',0,0,0 give "X".
				int firstUnwantedChar = stringUnnormalized.IndexOf('\0');
				if (firstUnwantedChar < 0)
				{
					return stringUnnormalized;
				}
				return stringUnnormalized.Substring(0, firstUnwantedChar);
			}
		}

		public int SupplierBatch
		{
			get {return _pcbInfo.supplierBatch;}
		}

		public int UniquePcbNo
		{
			get {return _pcbInfo.uniquePcbNo;}
		}

		public Byte[] raw
		{
			get
			{
				// A new array is built on each call, so changes a caller makes to it do not reach
				// the cached struct.
				Byte[] data = new Byte[32];
				data[0]  = _pcbInfo._raw;
				data[1]  = _pcbInfo.c14;
				data[2]  = _pcbInfo.c15;
				data[3]  = _pcbInfo.c16;
				data[4]  = _pcbInfo.c17;
				data[5]  = _pcbInfo.c18;
				data[6]  = _pcbInfo.c19;
				data[7]  = _pcbInfo.c20;
				data[8]  = _pcbInfo.c21;
				data[9]  = _pcbInfo.c22;
				data[10] = _pcbInfo.c23;
				data[11] = _pcbInfo.c24;
				data[12] = _pcbInfo.c25;
				data[13] = _pcbInfo.c26;
				data[14] = _pcbInfo.c27;
				data[15] = _pcbInfo.c28;
				data[16] = _pcbInfo.c29;
				data[17] = _pcbInfo.c30;
				data[18] = _pcbInfo.c31;
				data[19] = _pcbInfo.c32;
				data[20] = _pcbInfo.c33;
				data[21] = _pcbInfo.c34;
				data[22] = _pcbInfo.c35;
				data[23] = _pcbInfo.c36;
				data[24] = _pcbInfo.c37;
				data[25] = _pcbInfo.c38;
				data[26] = _pcbInfo.c39;
				data[27] = _pcbInfo.c40;
				data[28] = _pcbInfo.c41;
				data[29] = _pcbInfo.c42;
				data[30] = _pcbInfo.c43;
				data[31] = _pcbInfo.c44;
				return data;
			}
		}
	}
}
