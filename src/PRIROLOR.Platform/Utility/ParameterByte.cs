/*
 * Holds a parameter whose value is a single byte, on top of the generic Parameter<byte> base.
 * ToBinary writes the current value as a one-element array, reading under the base read lock when
 * the parameter is synchronized. FromBinaryOverride reads the value back from a shared buffer at a
 * caller-held offset and advances that offset.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.Platform.Utility {
	/// <summary>
	/// Parameter byte class
	/// </summary>
	[Serializable, ComVisible(false)]
	internal class ParameterByte : Parameter<byte>, IParameter<byte> {

		#region Private constant

		private const string versionByte = "1";

		#endregion
		#region public override methods - ToBinary, Clone, GetObjectData

		public override object Clone() {
			return new ParameterByte(this);
		}

		/// <summary>
		/// When Undefined, the raw m_val field is returned instead of going through the Value
		/// property, so the output is always exactly one byte.
		/// </summary>
		public override byte[] ToBinary() {
			bool wasLocked = false;
			if (synchronized) {
				// The flag from AcquireReadLock is handed back to ReleaseReadLock in the finally
				// block, so the lock is released even if reading Value throws.
				wasLocked = AcquireReadLock();
			}
			byte   tmpval;
			try {
				tmpval = (Undefined) ? m_val : ((IParameter<byte>)this).Value;
			} finally {
				if (synchronized) {
					ReleaseReadLock(wasLocked);
				}
			}
			return new byte[] { tmpval};
		}
		#endregion

		#region Constructors, destructors and statics

		public ParameterByte() {}

		public ParameterByte(string name, IValueDomain valueDomain) : this(name, valueDomain, (byte)0) {}
		
		/// <summary>
		/// m_val is seeded as well as DefaultValue, so a new parameter starts at its default; the
		/// two-argument constructor passes 0.
		/// </summary>
		public ParameterByte(string name, IValueDomain valueDomain, byte defaultValue) : base(name, valueDomain) {
			DefaultValue    = defaultValue;
			this.m_val       = defaultValue;
		}
		
		public ParameterByte(ParameterByte par) : base(par) {
		}

		public ParameterByte(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		public ParameterByte(BKXmlTextReader xmlReader) : base(xmlReader) {
		}
		#endregion

		#region public override method - FromBinaryOverride

		protected override void FromBinaryOverride(byte[] array, ref int offset) {
			if (array.Length < offset + sizeValue) {
				throw ErrorUtility.Argument("array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}", "ParameterByte.FromBinaryOverride", sizeValue, offset);
			}
			// SetValueT is given the byte at offset, and offset then moves past sizeValue bytes so
			// the next reader of the same buffer starts after this value.
			SetValueT(array[offset]);
			offset = offset + sizeValue;
		}

		#endregion

	}

}
