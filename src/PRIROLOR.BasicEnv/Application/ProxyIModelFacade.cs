/*
 * Forwards each IModelFacade call over a remoting channel. Arguments are serialized into a byte
 * buffer and sent with a method tag through remotingAdmin.SendCall, and any answer is decoded into
 * the return value. Every method first fetches the channel's formatter if it is not yet set and
 * caches it in the inherited formatter field, so whichever call comes first fills it for the rest.
 * The argument order, the format version and the tag string form a contract with the receiving
 * side, and a change to any of them here needs the same change there. Methods returning void drop
 * the answer that SendCall returns.
 */
using PRIROLOR.Platform.Communication;


namespace PRIROLOR.BasicEnv.Application
{
	public class ProxyIModelFacade : CERemotingProxyBase, IModelFacade
	{

		/// <summary>
		/// Sends no arguments: argBuffer is allocated, but lengthAnswerBuffer stays 0, so SendCall
		/// is told to send zero bytes of it.
		/// </summary>
		public virtual string[] GetVersionInformation()
		{
			int lengthAnswerBuffer = 0;
			byte[] argBuffer = new byte[128];
			// Every method repeats this check because any of them may be the first call made on
			// this instance.
			if (formatter == null)
			{
				formatter = remotingAdmin.GetFormatter(channelName);
			}
			byte[] answer = remotingAdmin.SendCall(channelName, objectName, "GetVersionInformation", argBuffer, lengthAnswerBuffer);

			// lengthAnswerBuffer is reused: before the call it held the argument byte count for
			// SendCall, and from here on it is the read position in the answer, so it must be
			// reset to 0 first.
			lengthAnswerBuffer = 0;
			string[] returnValue;
			// These three version getters use the plain Read, because the stub answers them with
			// the plain Write. The other calls use ReleaseV1 on both sides. Each pair must stay
			// matched.
			formatter.Read(answer, ref lengthAnswerBuffer, out returnValue);
			return returnValue;

		}

		/// <summary>
		/// Same shape as GetVersionInformation, but the answer is read as a single string.
		/// </summary>
		public virtual string GetModelVersion()
		{
			int lengthAnswerBuffer = 0;
			byte[] argBuffer = new byte[128];
			if (formatter == null)
			{
				formatter = remotingAdmin.GetFormatter(channelName);
			}
			byte[] answer = remotingAdmin.SendCall(channelName, objectName, "GetModelVersion", argBuffer, lengthAnswerBuffer);

			lengthAnswerBuffer = 0;
			string returnValue;
			formatter.Read(answer, ref lengthAnswerBuffer, out returnValue);
			return returnValue;

		}

		/// <summary>
		/// Same as GetModelVersion apart from the method tag.
		/// </summary>
		public virtual string GetModelFileVersion()
		{
			int lengthAnswerBuffer = 0;
			byte[] argBuffer = new byte[128];
			if (formatter == null)
			{
				formatter = remotingAdmin.GetFormatter(channelName);
			}
			byte[] answer = remotingAdmin.SendCall(channelName, objectName, "GetModelFileVersion", argBuffer, lengthAnswerBuffer);

			lengthAnswerBuffer = 0;
			string returnValue;
			formatter.Read(answer, ref lengthAnswerBuffer, out returnValue);
			return returnValue;

		}

		/// <summary>
		/// After max is written, lengthAnswerBuffer holds the number of argument bytes, and that
		/// count is what SendCall sends. The answer is decoded as a byte array in the ReleaseV1
		/// format.
		/// </summary>
		public virtual byte[] GetChanges(int max)
		{
			int lengthAnswerBuffer = 0;
			byte[] argBuffer = new byte[128];
			if (formatter == null)
			{
				formatter = remotingAdmin.GetFormatter(channelName);
			}
			((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, max, ref argBuffer, ref lengthAnswerBuffer);
			// The suffix after the four underscores follows the parameter types, with In for each
			// int. The ParameterChanged overloads end in Bya, Bo or St for a last argument of
			// byte[], bool or string.
			byte[] answer = remotingAdmin.SendCall(channelName, objectName, "GetChanges____In", argBuffer, lengthAnswerBuffer);

			lengthAnswerBuffer = 0;
			byte[] returnValue;
			((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, answer, ref lengthAnswerBuffer, out returnValue);
			return returnValue;

		}

		/// <summary>
		/// Writes collection, nameIndex, part and val in that order, and the receiving side has to
		/// read them in the same order.
		/// </summary>
		public virtual void ParameterChanged(int collection, int nameIndex, int part, byte[] val)
		{
			int lengthAnswerBuffer = 0;
			byte[] argBuffer = new byte[128];
			if (formatter == null)
			{
				formatter = remotingAdmin.GetFormatter(channelName);
			}
			((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, collection, ref argBuffer, ref lengthAnswerBuffer);
			((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, nameIndex, ref argBuffer, ref lengthAnswerBuffer);
			((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, part, ref argBuffer, ref lengthAnswerBuffer);
			((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, val, ref argBuffer, ref lengthAnswerBuffer);
			// Each overload has its own tag, so the receiver can tell which type val was written
			// as.
			remotingAdmin.SendCall(channelName, objectName, "ParameterChanged____InInInBya", argBuffer, lengthAnswerBuffer);

		}

		/// <summary>
		/// Same as the byte[] overload, except that val is written as a bool and the tag ends in
		/// Bo.
		/// </summary>
		public virtual void ParameterChanged(int collection, int nameIndex, int part, bool val)
		{
			int lengthAnswerBuffer = 0;
			byte[] argBuffer = new byte[128];
			if (formatter == null)
			{
				formatter = remotingAdmin.GetFormatter(channelName);
			}
			((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, collection, ref argBuffer, ref lengthAnswerBuffer);
			((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, nameIndex, ref argBuffer, ref lengthAnswerBuffer);
			((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, part, ref argBuffer, ref lengthAnswerBuffer);
			((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, val, ref argBuffer, ref lengthAnswerBuffer);
			remotingAdmin.SendCall(channelName, objectName, "ParameterChanged____InInInBo", argBuffer, lengthAnswerBuffer);

		}

		/// <summary>
		/// String form of ParameterChanged; its tag ends in St.
		/// </summary>
		public virtual void ParameterChanged(int collection, int nameIndex, int part, string val)
		{
			int lengthAnswerBuffer = 0;
			byte[] argBuffer = new byte[128];
			if (formatter == null)
			{
				formatter = remotingAdmin.GetFormatter(channelName);
			}
			((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, collection, ref argBuffer, ref lengthAnswerBuffer);
			((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, nameIndex, ref argBuffer, ref lengthAnswerBuffer);
			((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, part, ref argBuffer, ref lengthAnswerBuffer);
			((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, val, ref argBuffer, ref lengthAnswerBuffer);
			remotingAdmin.SendCall(channelName, objectName, "ParameterChanged____InInInSt", argBuffer, lengthAnswerBuffer);

		}

		/// <summary>
		/// Sends collection and then nameIndex, and returns the answer decoded as a byte array; the
		/// proxy does not interpret those bytes.
		/// </summary>
		public virtual byte[] GetParameter(int collection, int nameIndex)
		{
			int lengthAnswerBuffer = 0;
			byte[] argBuffer = new byte[128];
			if (formatter == null)
			{
				formatter = remotingAdmin.GetFormatter(channelName);
			}
			((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, collection, ref argBuffer, ref lengthAnswerBuffer);
			((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, nameIndex, ref argBuffer, ref lengthAnswerBuffer);
			byte[] answer = remotingAdmin.SendCall(channelName, objectName, "GetParameter____InIn", argBuffer, lengthAnswerBuffer);

			lengthAnswerBuffer = 0;
			byte[] returnValue;
			((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, answer, ref lengthAnswerBuffer, out returnValue);
			return returnValue;

		}

		/// <summary>
		/// Sends only collection and returns the names decoded from the answer as a string array.
		/// </summary>
		public virtual string[] GetParameterNames(int collection)
		{
			int lengthAnswerBuffer = 0;
			byte[] argBuffer = new byte[128];
			if (formatter == null)
			{
				formatter = remotingAdmin.GetFormatter(channelName);
			}
			((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, collection, ref argBuffer, ref lengthAnswerBuffer);
			byte[] answer = remotingAdmin.SendCall(channelName, objectName, "GetParameterNames____In", argBuffer, lengthAnswerBuffer);

			lengthAnswerBuffer = 0;
			string[] returnValue;
			((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, answer, ref lengthAnswerBuffer, out returnValue);
			return returnValue;

		}

		/// <summary>
		/// Writes tag and then parameter. The one-argument overload below uses the tag
		/// CommandExecute____St, so the two overloads reach the receiver under different tags.
		/// </summary>
		public virtual void CommandExecute(string tag, string parameter)
		{
			int lengthAnswerBuffer = 0;
			byte[] argBuffer = new byte[128];
			if (formatter == null)
			{
				formatter = remotingAdmin.GetFormatter(channelName);
			}
			((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, tag, ref argBuffer, ref lengthAnswerBuffer);
			((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, parameter, ref argBuffer, ref lengthAnswerBuffer);
			remotingAdmin.SendCall(channelName, objectName, "CommandExecute____StSt", argBuffer, lengthAnswerBuffer);

		}

		public virtual void CommandExecute(string tag)
		{
			int lengthAnswerBuffer = 0;
			byte[] argBuffer = new byte[128];
			if (formatter == null)
			{
				formatter = remotingAdmin.GetFormatter(channelName);
			}
			((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, tag, ref argBuffer, ref lengthAnswerBuffer);
			remotingAdmin.SendCall(channelName, objectName, "CommandExecute____St", argBuffer, lengthAnswerBuffer);

		}

		/// <summary>
		/// Sends no arguments, like the version getters, yet decodes its answer with ReleaseV1
		/// instead of the plain Read.
		/// </summary>
		public virtual string[] GetCommandNames()
		{
			int lengthAnswerBuffer = 0;
			byte[] argBuffer = new byte[128];
			if (formatter == null)
			{
				formatter = remotingAdmin.GetFormatter(channelName);
			}
			byte[] answer = remotingAdmin.SendCall(channelName, objectName, "GetCommandNames", argBuffer, lengthAnswerBuffer);

			lengthAnswerBuffer = 0;
			string[] returnValue;
			((IFormatterCompatibility)formatter).Read(BinaryFormatterVersion.ReleaseV1, answer, ref lengthAnswerBuffer, out returnValue);
			return returnValue;

		}

		/// <summary>
		/// Sends name and then passwd under the bare tag Reset, which has no type suffix, so the
		/// receiver must expect exactly two strings under that tag.
		/// </summary>
		public virtual void Reset(string name, string passwd)
		{
			int lengthAnswerBuffer = 0;
			byte[] argBuffer = new byte[128];
			if (formatter == null)
			{
				formatter = remotingAdmin.GetFormatter(channelName);
			}
			((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, name, ref argBuffer, ref lengthAnswerBuffer);
			((IFormatterCompatibility)formatter).Write(BinaryFormatterVersion.ReleaseV1, passwd, ref argBuffer, ref lengthAnswerBuffer);
			remotingAdmin.SendCall(channelName, objectName, "Reset", argBuffer, lengthAnswerBuffer);

		}



		/// <summary>
		/// Passes channelName and objectName to the base constructor; this class declares no fields
		/// of its own.
		/// </summary>
		public ProxyIModelFacade(string channelName, string objectName) : base(channelName, objectName)
		{
		}
	}
}
