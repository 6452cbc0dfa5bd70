/*
 * Converts a group's parameters into one payload and back, keeping a version number and any
 * trailing bytes it cannot interpret. ParametersToBytes returns one byte chunk per parameter plus
 * the retained opaque bytes. BytesToParameters reads parameters in collection order, keeps
 * leftover bytes for the next write, checks the file's version against the group's own and calls
 * the subclass hook SetupLoaded. DataTypeSupported gates both directions by rank and data type.
 */
using System;
using System.IO;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Storage
{
    abstract public class ParameterGroup : IStorageParameterGroup
    {
        /// <summary>
        /// Called after parameters are filled from a file, with the file's group version (-1 for
        /// the 65535 marker), before the version checks run.
        /// </summary>
        protected abstract void SetupLoaded(int version);

        private bool groupRead = false;
        private int id;
        private int version;
        private IParameterCollection parameters;
        private byte[] emptyByteArray = new byte[0];

        /// <summary>
        /// Bytes found after the last known parameter on the latest read; written back after the
        /// parameters, so data from a newer version survives a round trip.
        /// </summary>
        private byte[] opaqueBytes = new byte[0];

        public ParameterGroup()
        {
            parameters = new ParameterCollection();
        }

        public int GroupId
        {
            get { return id; }
            set { id = value; }
        }

        public int Version
        {
            get { return version; }
            set { version = value; }
        }

        public IParameterCollection Parameters
        {
            get { return parameters; }
        }

        public void ConnectTo(IParameterCollection collectionToConnectTo)
        {
            // Adds each of this group's parameters to the other collection; DisconnectFrom removes
            // the same objects again.
            int paramCount = parameters.Count;
            for (int i = 0; i < paramCount; i++)
            {
                collectionToConnectTo.Add(parameters[i]);
            }
        }

        public void DisconnectFrom(IParameterCollection collection)
        {
            int paramCount = parameters.Count;
            for (int i = 0; i < paramCount; i++)
            {
                collection.Remove(parameters[i]);
            }
        }

        private bool ScalarDatatypeSupported(IParameter parameter)
        {

            switch (parameter.DataType)
            {

                case ParameterDataType.Boolean:
                case ParameterDataType.Byte:
                case ParameterDataType.Int16:
                case ParameterDataType.Int32:
                case ParameterDataType.Int64:
                case ParameterDataType.UInt16:
                case ParameterDataType.UInt32:
                case ParameterDataType.Single:
                case ParameterDataType.Double:
                case ParameterDataType.Decimal:
                case ParameterDataType.DateTime:
                case ParameterDataType.DateTimeZone:
                case ParameterDataType.TimeSpan:
                case ParameterDataType.Enum:
                case ParameterDataType.String:
                    {
                        return true;
                    }
            }

            return false;
        }

        private bool VectorDatatypeSupported(IParameter parameter)
        {

            switch (parameter.DataType)
            {

                case ParameterDataType.Byte:
                case ParameterDataType.Int16:
                case ParameterDataType.Int32:
                case ParameterDataType.UInt16:
                case ParameterDataType.UInt32:
                case ParameterDataType.Decimal:
                    {
                        return true;
                    }
            }

            return false;
        }

        /// <summary>
        /// Returns true or throws ArgumentOutOfRangeException and never returns false, so callers
        /// use it as a guard. Scalars allow more types than arrays: Double, for example, is
        /// accepted at rank 0 but rejected at rank 1.
        /// </summary>
        private bool DataTypeSupported(IParameter parameter)
        {

            switch (parameter.Rank)
            {

                case 0: /* scalar */
                    if (ScalarDatatypeSupported(parameter))
                    {
                        return true;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException("parameter.DataType", string.Format("The Datatype: '{0}' is not supported for scalar parameter", parameter.DataType.ToString()));
                    }

                case 1: /* array */
                    if (VectorDatatypeSupported(parameter))
                    {
                        return true;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException("parameter.DataType", string.Format("The DataType: '{0}' is not supported for array parameter", parameter.DataType.ToString()));
                    }

                default:
                    {
                        throw new ArgumentOutOfRangeException("Rank > 1 not supported");
                    }

            }
        }

        public virtual int ParametersToBytes(out byte[][] byteRepresentations)
        {
            int _bytes = 0;
            int paramCount = parameters.Count;
            // The extra slot holds opaqueBytes, so the last chunk may be empty.
            byteRepresentations = new byte[paramCount + 1][]; /* 1 added to include Opaque bytes, */

            for (int i = 0; i < paramCount; i++)
            {
                _bytes += ParameterToByte(parameters[i], out byteRepresentations[i]);
            }

            byteRepresentations[paramCount] = opaqueBytes;
            _bytes += opaqueBytes.GetLength(0);
            // The total is capped because DiskOpenSetup stores it in a two-byte length field;
            // 40000 parameter bytes plus 30000 opaque bytes, for example, are rejected.
            if (_bytes > ushort.MaxValue)
            {
                throw new ArgumentOutOfRangeException("Length of parameter values (= {0}) exceeds 65535");
            }

            return _bytes;
        }

        private int ParameterToByte(IParameter parameter, out byte[] bytes)
        {
            int length = 0;
            bytes = null;
            if (DataTypeSupported(parameter))
            {
                bytes = parameter.ToBinary();
                length = bytes.GetLength(0);
            }
            return length;
        }

        public virtual void BytesToParameters(byte[] byteRepresentation, int length, int groupVersionInFile)
        {
            // NOTE! Even though sign is wrong here, a magic -1 value for ushort.MaxValue of a very early logger release
            // NOTE! is reapplied here
            ushort phantomMinusValue = ushort.MaxValue;
            if (groupVersionInFile == phantomMinusValue)
            {
                groupVersionInFile = -1;
            }

            // arrayIndex advances by whatever FromBinary consumes; once it equals length, each
            // remaining parameter is counted as missing and keeps its current value.
            int arrayIndex = 0;
            bool paramMissing = false;
            bool extraBytes = false;

            for (int i = 0; i < parameters.Count; i++)
            {
                if (arrayIndex == length)
                {
                    paramMissing = true;
                }
                else
                {
                    BytesToParameter(parameters[i], byteRepresentation, ref arrayIndex);
                }
            }

            // SetupLoaded runs before the version checks, so it is called even when one of them
            // then throws.
            SetupLoaded(groupVersionInFile);

            // Example: length 30 with parameters consuming 24 bytes leaves 6 bytes kept in
            // opaqueBytes; with no leftovers opaqueBytes is reset to empty, so bytes from an
            // earlier read are not written again.
            int extraBytesCount = length - arrayIndex;
            if (extraBytesCount > 0)
            {
                extraBytes = true;

                opaqueBytes = new byte[extraBytesCount];
                for (int i = 0; i < extraBytesCount; i++)
                {
                    opaqueBytes[i] = byteRepresentation[arrayIndex + i];
                }
            }

            else
            {
                opaqueBytes = emptyByteArray;
            }

            // Missing values are accepted only from a file older than this group, and extra bytes
            // only from a file newer than it. Example: with Version 3, a version 2 file that ends
            // early is fine, while the same short data stamped version 3 throws.
            if (paramMissing && Version <= groupVersionInFile)
            {
                throw new IOException("Missing parameter values in setup with same or later vesion.");
            }

            if (extraBytes && Version > groupVersionInFile)
            {
                throw new IOException("Extra parameter values found in setup with same or earlier version.");
            }


            // Adopting the newer file version means a later write stamps that version next to the
            // preserved opaque bytes.
            if (Version < groupVersionInFile)
            {
                Version = groupVersionInFile;
            }
        }

        private void BytesToParameter(IParameter parameter, byte[] bytes, ref int arrayIndex)
        {
            if (DataTypeSupported(parameter))
            {
                parameter.FromBinary(bytes, ref arrayIndex);
            }
        }

        public void WriteToTextFile(StreamWriter sw)
        {
            sw.Write(" GroupId=" + GroupId.ToString() + " Version=" + Version.ToString() + " Type=" + this.GetType().ToString());
            sw.WriteLine();
            foreach (IParameter param in Parameters)
            {
                sw.Write("    Name=" + param.Name.ToString() + " LocalName=" + param.LocalName.ToString() +
                         " Rank=" + param.Rank.ToString() + " DataType=" + param.DataType.ToString());
                // Undefined parameters are reported without touching Value.
                if (param.Undefined)
                {
                    sw.Write(" Value is undefined");
                }
                else
                {
                    sw.Write(" Value=" + param.Value.ToString());
                }
                sw.WriteLine();
            }
        }

        public bool GroupRead
        {
            get { return groupRead; }
            set
            {
                groupRead = value;
            }
        }
    }
}
