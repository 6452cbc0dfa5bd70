/*
 * Flag values for commands; each member is a separate bit, so Start, Stop, Reset and Freeze can be
 * combined with bitwise OR.
 */
using System;

namespace PRIROLOR.Platform.Data
{
	[Flags]
	public enum CommandType : long
	{
		Unknown = 0x00,
		Start = 0x01,
		Stop = 0x02,
		Reset = 0x04,
		Freeze = 0x08
	}
}
