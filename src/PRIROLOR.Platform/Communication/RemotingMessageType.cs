/*
 * Tags remoting messages as call, return or exception, in one byte.
 */
using System;

namespace PRIROLOR.Platform.Communication
{
	public enum RemotingMessageType : byte
	{
		Unknown = 0,
		Call = 1,
		Return = 2,
		Exception
	}
}
