/*
 * Read-only identification record of one board: status, maker, part and version numbers,
 * programming date, order and supplier data, a unique board number and the raw bytes.
 */
using System;

namespace PRIROLOR.BasicEnv.Hardware
{
	/// <summary>
	/// Identification record of one board.
	/// </summary>
	public interface IPcbInfo
	{
		PcbInfoStatus Status { get; }
		int Manufacturer { get; }
		string PartNo { get; }
		int VersionNoPcb { get; }
		int VersionNoMount { get; }
		DateTime ProgrammingDate { get; }
		int OraclePONo { get; }
		int OraclePORelease { get; }
		string SupplierID { get; }
		int SupplierBatch { get; }
		int UniquePcbNo { get; }
		Byte[] raw { get; }
	}
}
