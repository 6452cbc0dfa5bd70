/*
 * Serves remote calls for IModelFacade. Invoke switches on the method key, decodes arguments from
 * argBuffer in the order the proxy wrote them, calls the facade held in obj and encodes any return
 * value into answerBuffer. A suffix after "____" lists the argument types, so each overload has
 * its own case. The three version getters answer with the plain formatter Write, and the other
 * answers use ReleaseV1, which the proxy's reads must mirror. Keys with a void result leave
 * answerBuffer null and answerBufferLength 0.
 */
using System;

using PRIROLOR.Platform.Communication;


namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Server-side dispatcher. It decodes the arguments for each method key, calls the facade and
	/// encodes any return value.
	/// </summary>
	public class StubIModelFacade : CERemotingStubBase, IRemotingStub
	{
		
		/// <summary>
		/// answerBufferLength goes by ref into every Write, which advances it. After a case
		/// returns, it therefore holds how many bytes of answerBuffer are filled, not the array
		/// size.
		/// </summary>
		public override void Invoke(string methodName, byte[] argBuffer, IFormatter formatter, ref byte[] answerBuffer, ref int answerBufferLength)
		{
			// Cleared up front, so void methods return no answer.
			answerBuffer = null;
			answerBufferLength = 0;

			switch(methodName)
			{

				case "GetVersionInformation":
				{
					// No arguments belong to this key, so argBuffer is never read. The same holds
					// for the other two version getters and for GetCommandNames.
					string[] returnValue = obj.GetVersionInformation();
					// The buffer is passed by ref, so the formatter can replace it. 128 is only a
					// starting size.
					answerBuffer = new byte[128];
					// The plain Write matches the proxy's plain Read for the three version
					// getters.
					formatter.Write(returnValue, ref answerBuffer, ref answerBufferLength);
					return;
				}
				case "GetModelVersion":
				{
					string returnValue = obj.GetModelVersion();
					answerBuffer = new byte[128];
					formatter.Write(returnValue, ref answerBuffer, ref answerBufferLength);
					return;
				}
				case "GetModelFileVersion":
				{
					string returnValue = obj.GetModelFileVersion();
					answerBuffer = new byte[128];
					formatter.Write(returnValue, ref answerBuffer, ref answerBufferLength);
					return;
				}
				// max goes to the facade unchanged. The returned byte array is encoded with
				// ReleaseV1, because the proxy decodes this answer with the ReleaseV1 Read.
				case "GetChanges____In":
				{
					// inPos advances through the arguments, so reads must follow the proxy's write
					// order.
					int inPos = 0;
					int max;
					((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, argBuffer, ref inPos, out max);
					byte[] returnValue = obj.GetChanges(max);
					answerBuffer = new byte[128];
					((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, returnValue, ref answerBuffer, ref answerBufferLength);
					return;
				}
				// The byte-array overload of the proxy sends this key. The three ParameterChanged
				// cases read the same three ints and differ only in the type decoded for val.
				case "ParameterChanged____InInInBya":
				{
					int inPos = 0;
					int collection;
					((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, argBuffer, ref inPos, out collection);
					int nameIndex;
					((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, argBuffer, ref inPos, out nameIndex);
					int part;
					((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, argBuffer, ref inPos, out part);
					byte[] val;
					((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, argBuffer, ref inPos, out val);
					obj.ParameterChanged(collection, nameIndex, part, val);
					return;
				}
				// The bool overload sends this key. Reading val as any other type would misread
				// the buffer.
				case "ParameterChanged____InInInBo":
				{
					int inPos = 0;
					int collection;
					((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, argBuffer, ref inPos, out collection);
					int nameIndex;
					((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, argBuffer, ref inPos, out nameIndex);
					int part;
					((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, argBuffer, ref inPos, out part);
					bool val;
					((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, argBuffer, ref inPos, out val);
					obj.ParameterChanged(collection, nameIndex, part, val);
					return;
				}
				// The string overload sends this key. It has the same layout, with val decoded as
				// a string.
				case "ParameterChanged____InInInSt":
				{
					int inPos = 0;
					int collection;
					((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, argBuffer, ref inPos, out collection);
					int nameIndex;
					((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, argBuffer, ref inPos, out nameIndex);
					int part;
					((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, argBuffer, ref inPos, out part);
					string val;
					((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, argBuffer, ref inPos, out val);
					obj.ParameterChanged(collection, nameIndex, part, val);
					return;
				}
				// collection is read before nameIndex. Both are ints, so swapping the order here
				// or in the proxy would still decode and silently pass them crosswise.
				case "GetParameter____InIn":
				{
					int inPos = 0;
					int collection;
					((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, argBuffer, ref inPos, out collection);
					int nameIndex;
					((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, argBuffer, ref inPos, out nameIndex);
					byte[] returnValue = obj.GetParameter(collection, nameIndex);
					answerBuffer = new byte[128];
					((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, returnValue, ref answerBuffer, ref answerBufferLength);
					return;
				}
				case "GetParameterNames____In":
				{
					int inPos = 0;
					int collection;
					((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, argBuffer, ref inPos, out collection);
					string[] returnValue = obj.GetParameterNames(collection);
					answerBuffer = new byte[128];
					((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, returnValue, ref answerBuffer, ref answerBufferLength);
					return;
				}
				// tag comes before parameter. Both are strings, so an order mismatch with the
				// proxy would not fail, only swap the values.
				case "CommandExecute____StSt":
				{
					int inPos = 0;
					string tag;
					((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, argBuffer, ref inPos, out tag);
					string parameter;
					((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, argBuffer, ref inPos, out parameter);
					obj.CommandExecute(tag, parameter);
					return;
				}
				case "CommandExecute____St":
				{
					int inPos = 0;
					string tag;
					((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, argBuffer, ref inPos, out tag);
					obj.CommandExecute(tag);
					return;
				}
				// Unlike the version getters, this answer uses ReleaseV1, matching the proxy's
				// ReleaseV1 Read.
				case "GetCommandNames":
				{
					string[] returnValue = obj.GetCommandNames();
					answerBuffer = new byte[128];
					((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, returnValue, ref answerBuffer, ref answerBufferLength);
					return;
				}
				// The proxy sends this key with no type suffix, so it is the only Reset case. Both
				// strings are decoded under it.
				case "Reset":
				{
					int inPos = 0;
					string name = string.Empty;
					string passwd = string.Empty;
					// A null or empty buffer is allowed, and name and passwd stay empty. The proxy
					// always writes both strings.
					if (argBuffer != null && argBuffer.Length > 0)
					{
						((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, argBuffer, ref inPos, out name);
						((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, argBuffer, ref inPos, out passwd);
					}
					// The facade is called even when no arguments arrived, with both strings
					// empty.
					obj.Reset(name, passwd);
					return;
				}

				default:
					// Any key not listed here fails with the method and object name in the
					// message.
					throw new MissingMethodException(@"Method/Property: '" + methodName + @"' is not implemented in remote stub: '" + objectName + @"'.");
			}
		}

		/// <summary>
		/// obj goes to the base constructor and is also kept in this class's own typed field,
		/// through which every case in Invoke calls the facade.
		/// </summary>
		public StubIModelFacade(IModelFacade obj, string objectName) : base(obj, objectName)
		{
			this.obj = obj;
		}

		/// <summary>
		/// This field is set only in the constructor, and every case in Invoke dispatches through
		/// it.
		/// </summary>
		private IModelFacade obj;
	}
}
