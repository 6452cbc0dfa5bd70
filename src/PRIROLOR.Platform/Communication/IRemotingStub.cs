/*
 * Exposes a named object and runs calls on it from encoded arguments, filling an answer buffer.
 */
using System;

namespace PRIROLOR.Platform.Communication
{
	public interface IRemotingStub
	{
		string ObjectName { get; }
		object Object { get; }
		void Invoke(string methodName, byte[] argBuffer, IFormatter formatter, ref byte[] answerBuffer, ref int answerBufferLength);
	}
}
