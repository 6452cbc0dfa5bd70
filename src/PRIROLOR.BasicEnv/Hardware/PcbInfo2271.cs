/*
 * Reads a board's identification record through a native call twice, once by the board's own id
 * and once by its paired copy id, then cross-checks the two results. Failed reads set flags in the
 * status, and the record kept depends on which reads worked. The status and record are fixed in
 * the constructor and then exposed read-only through the properties.
 */
using System.Runtime.InteropServices;
using System.IO;

namespace PRIROLOR.BasicEnv.Hardware
{
    class PcbInfo2271 : IPcbInfo
    {
        /// <summary>
        /// A zero return is treated as a failed read; any other value counts as success.
        /// </summary>
        [DllImport("slmapi.dll", SetLastError=true)]
        private static extern int SystemGetPcbInformation(Pcb pcb, out PCB_INFORMATION info);

        public PcbInfo2271(Pcb pcb)
        {
            // No read is done for Tender, so status stays 0 and every property returns the default
            // record's values.
            if (pcb == Pcb.Tender)
            {
                status = 0;
                return;
            }

            Pcb copypcb;

            // Chooses the id for the second read. Pda is read twice by the same id, and any board
            // not listed throws before any read.
            switch (pcb)
            {
                default:
                    throw new IOException("Invalid PCB " + pcb + " specified");
                case Pcb.Pda:
                    copypcb = Pcb.Pda;
                    break;
                case Pcb.Frontend:
                    copypcb = Pcb.FrontendCopy;
                    break;
                case Pcb.Display:
                    copypcb = Pcb.DisplayCopy;
                    break;
                case Pcb.CameraMic:
                    copypcb = Pcb.CameraMicCopy;
                    break;
            }

            // The status starts at zero so each failed read below can add its own flag.
            status = 0;

            PCB_INFORMATION ulan, i2c;
            if (SystemGetPcbInformation(pcb, out ulan) == 0)
            {
                status |= PcbInfoStatus.uLanReadError;
            }

            if (SystemGetPcbInformation(copypcb, out i2c) == 0)
            {
                status |= PcbInfoStatus.I2CReadError;
            }

            // Both reads worked: compare them. One failed: keep the other. For example, if only
            // the ulan read failed, status is uLanReadError and the i2c record is used. Both
            // failed: status holds both flags and the record is left empty.
            if (status == 0)
            {
                if (ulan.Equals(i2c))
                {
                    status = PcbInfoStatus.OK;
                    info = ulan;
                }
                else
                {
                    // On a mismatch the ulan record is still the one exposed.
                    status = PcbInfoStatus.Mismatch;
                    info = ulan;
                }
            }
            else if (status == PcbInfoStatus.uLanReadError)
            {
                info = i2c;
            }
            else if (status == PcbInfoStatus.I2CReadError)
            {
                info = ulan;
            }
            else
            {
                info = new PCB_INFORMATION();
            }
        }

        private PcbInfo2271()
        {
        }

        /// <summary>
        /// The 88-byte sequential layout has to match the record the native call fills in, or the
        /// fields will be read at the wrong offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size=88, CharSet=CharSet.Unicode)]
        private struct PCB_INFORMATION
        {
            public int Manufacturer;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=8)]
            public string PartNo;
            public int VersionNoPcb;
            public int VersionNoMount;
            public int ProgrammingDate;
            public int OraclePONo;
            public int OraclePORelease;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
            public string SupplierID;
            public int SupplierBatch;
            public int UniquePcbNo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] RawContents;
            public override string ToString()
            {
                System.DateTime Zero = new System.DateTime(1998, 1, 1);
                // ProgrammingDate is a day count from a fixed base date, so a value of 10 gives
                // the base date plus ten days.
                Zero = Zero.AddDays((double)ProgrammingDate);
                string s = "";
                s += "Manufacturer: 0x" + Manufacturer.ToString("x") + (Manufacturer == 0x403 ? " (B&K)" : "") + "\r\n";
                s += "Part number: " + PartNo + "\r\n";
                s += "Version: " + VersionNoPcb + "." + VersionNoMount + "\r\n";
                s += "Supplier: " + SupplierID + "\r\n";
                s += "Batch/ID: " + SupplierBatch + "/" + UniquePcbNo + "\r\n";
                s += "Programming date: " + Zero.ToLongDateString() + "\r\n";
                s += "Oracle PO: " + OraclePONo + "\r\n";
                s += "Oracle Release: " + OraclePORelease + "\r\n";
                return s;
            }

            /// <summary>
            /// Equality looks only at the raw bytes, compared over this record's array length; the
            /// decoded fields are not compared.
            /// </summary>
            public override bool Equals(object o)
            {
                if (!(o is PCB_INFORMATION)) return false;
                PCB_INFORMATION oinfo = (PCB_INFORMATION)o;
                for (int i = 0; i < RawContents.Length; i++)
                {
                    if (RawContents[i] != oinfo.RawContents[i]) return false;
                }
                return true;
            }

            public override int GetHashCode()
            {
                return RawContents.GetHashCode();
            }
        }

        private PcbInfoStatus status;
        private PCB_INFORMATION info;

        public PcbInfoStatus Status { get { return status; } }
        public int Manufacturer { get { return info.Manufacturer; } }
        public string PartNo { get { return info.PartNo; } }
        public int VersionNoPcb { get { return info.VersionNoPcb; } }
        public int VersionNoMount { get { return info.VersionNoMount; } }
        /// <summary>
        /// The date is worked out again from the stored day count on each access.
        /// </summary>
        public System.DateTime ProgrammingDate { get { return new System.DateTime(1998, 1, 1).AddDays((double)info.ProgrammingDate); } }
        public int OraclePONo { get { return info.OraclePONo; } }
        public int OraclePORelease { get { return info.OraclePORelease; } }
        public string SupplierID { get { return info.SupplierID; } }
        public int SupplierBatch { get { return info.SupplierBatch; } }
        public int UniquePcbNo { get { return info.UniquePcbNo; } }
        public byte[] raw { get { return info.RawContents; } }
    }
}
