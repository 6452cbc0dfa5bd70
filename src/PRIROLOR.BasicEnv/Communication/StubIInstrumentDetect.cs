/*
 * Dispatches remote calls by method name to a wrapped IInstrumentDetect object and serializes each
 * result through the supplied formatter.
 */
using PRIROLOR.Platform.Communication;


namespace PRIROLOR.BasicEnv.Communication
{
public class StubIInstrumentDetect : CERemotingStubBase, IRemotingStub
{
	public StubIInstrumentDetect(
		IInstrumentDetect obj, 
		string objectName) : base(obj, objectName )
	{
		this.obj = obj;
	}

	public override void Invoke(
		string   methodName, 
		byte[]   argBuffer, 
		IFormatter   formatter,
		ref byte[] answerBuffer,
		ref int answerBufferLength)
	{
		// Cleared first so an unmatched method name returns a null answer of length zero.
		answerBuffer = null;
		answerBufferLength = 0;
		switch (methodName)
		{
			case "0":
			{
				int	 arg1;
				bool arg2;
				string arg3;
				bool arg4;
				bool arg5;
				string arg6;
				obj.GetInstrumentInfo(
					out   arg1,
					out   arg2,
					out   arg3,
					out   arg4,
					out   arg5,
					out   arg6);
				// Starts at 128 bytes. Each Write takes the buffer and length by ref, and the
				// writes follow the out-parameter order.
				answerBuffer = new byte[128];
				formatter.Write(arg1, ref   answerBuffer, ref   answerBufferLength);
				formatter.Write(arg2, ref   answerBuffer, ref   answerBufferLength);
				formatter.Write(arg3, ref   answerBuffer, ref   answerBufferLength);
				formatter.Write(arg4, ref   answerBuffer, ref   answerBufferLength);
				formatter.Write(arg5, ref   answerBuffer, ref   answerBufferLength);
				formatter.Write(arg6, ref   answerBuffer, ref   answerBufferLength);
				break;
			}
		}
	}

	/// <summary>
	/// Also passed to the base constructor.
	/// </summary>
	private IInstrumentDetect obj;

} // class
} // namespace
