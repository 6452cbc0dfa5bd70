/*
This class implements the IStorageParameterGroup interface
to be used by any application deriving from that interface.
*/
using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

using System.IO;

namespace PRIROLOR.Platform.Storage
{
    /// <summary>
    /// Summary description for ParameterGroup.
    /// </summary>
    public abstract class ParameterGroup : IStorageParameterGroup
    {
        private int id = 0;
        private int version = 0;
        private IParameterCollection parameters;

        /// <summary>
        /// Shared zero-length array assigned to opaqueBytes whenever a read finds no trailing
        /// bytes.
        /// </summary>
        private byte[] emptyByteArray = new byte[0];
        /// <summary>
        /// Holds bytes found after the last known parameter on read. They are written back after
        /// the parameter values, so data from a newer version survives a read and write round trip.
        /// </summary>
        private byte[] opaqueBytes = new byte[0];

        public ParameterGroup ()
        {
            parameters = new ParameterCollection();
        }
        
        // ******** IStorageParameterGroup Members ********
        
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
        
        /// <summary>
        /// Adds this group's own parameter objects to another collection. DisconnectFrom removes
        /// the same objects again.
        /// </summary>
        public void ConnectTo(IParameterCollection collectionToConnectTo)
        {
            int numParams = parameters.Count;
            for (int i = 0; i < numParams; i++)
            {
                collectionToConnectTo.Add(parameters[i]);
            }
        }
        public void DisconnectFrom(IParameterCollection collection)
        {
            int numParams = parameters.Count;
            for (int i = 0; i < numParams; i++)
            {
                collection.Remove(parameters[i]);
            }
        }
        
        // This method determines if a scalar parameter's datatype is supported for I/O to setup
        private bool ScalarDatatypeSupported(IParameter parameter)
        {
            switch(parameter.DataType)
            {
                case ParameterDataType.Int16:
                case ParameterDataType.UInt16:
                case ParameterDataType.Int32:
                case ParameterDataType.UInt32:
                case ParameterDataType.Int64:
                case ParameterDataType.UInt64:
                case ParameterDataType.Single:
                case ParameterDataType.Double:
                case ParameterDataType.String:
                case ParameterDataType.Boolean:
                case ParameterDataType.Enum:
                    return true;
                default:
                    return false;
            }
        }
        private bool VectorDatatypeSupported(IParameter parameter)
        {
            switch(parameter.DataType)
            {
                case ParameterDataType.Int16:
                case ParameterDataType.UInt16:
                case ParameterDataType.Int32:
                case ParameterDataType.UInt32:
                case ParameterDataType.Single:
                case ParameterDataType.Double:
                    return true;
                default:
                    return false;
            }
        }
        
        // This method determines if a datatype is supported for I/O
        private bool DataTypeSupported(IParameter parameter)
        {
            // This never returns false. Rank 0 and rank 1 either pass or throw, and any higher
            // rank throws. Vectors also reject the 64-bit, string, logical and bitmap types that
            // scalars accept.
            if (parameter.Rank == 0)
            {
                if (ScalarDatatypeSupported(parameter))
                {
                    return true;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("parameter.DataType", parameter.DataType.ToString() ,"This Datatype is not supported for scalar paramter");
                }
            } 
            else if (parameter.Rank == 1)
            {
                if (VectorDatatypeSupported(parameter))
                {
                    return true;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("parameter.DataType", parameter.DataType.ToString(), "This DataType is not supported for array paramter");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("Rank > 1 not supported");
            }
        }
		/// <summary>
		/// Writes the value of the parameters in the collection to a number of byte strings
		/// </summary>
		/// <param name="byteRepresentations">Value of the parameters as string</param>
		/// <returns>Number of defined values written. Can be lower than the collection count if vectors are shorter than declared.</returns>
        public virtual int ParametersToBytes(out byte[][] byteRepresentations)
        {
            /* Byte representation of parameters are written to file in a format
            * appended directly after each other. It is important that the ID of a
            * parameter is fixed. That is, if an upgraded software has new parameters
            * appended then the version ID must be incremented whereby backward
            * compatibility is still possible.
            * 
            * Appended values are stored in byte array opaqueBytes. This is because there will
            * typically be a small amount of this, if at all any, and it would not be practical
            * to have allocate space for each parameter for this information. Rather space is
            * allocated when needed and juste resized when necessary, which will happen each 
            * time if the number of values increases. The values of this array is written 
            * after the parameter values.
            */
            int requiredLength = 0;
            // The output array has one slot per parameter plus a last slot for the opaque bytes.
            // For example, 3 parameters give 4 entries.
            int numParams = parameters.Count;

            // Allocate space
            byteRepresentations = new byte[numParams+1][];

            // Parameters
            for (int i = 0; i < numParams; i++)
            {
                // Write parameter length and value to file
                requiredLength += ParameterToByte(parameters[i], out byteRepresentations[i]);
            }
            // Opaque bytes
            byteRepresentations[numParams] = opaqueBytes;
            requiredLength += opaqueBytes.GetLength(0);

            // The total, including opaque bytes, must fit in 16 bits: 65535 bytes passes and 65536
            // throws. The method returns this byte total, not a count of values.
            if (requiredLength > UInt16.MaxValue)
            {
                throw new ArgumentOutOfRangeException("Length of parameter values (= {0}) exceeds " + UInt16.MaxValue);
            }

            return requiredLength;
        }
        
        private int ParameterToByte(IParameter parameter, out byte[] bytes)
        {
            int byteCount=0;
            bytes = null;
            // An unsupported type throws here rather than leaving bytes null with a count of zero.
            if (DataTypeSupported(parameter))
            {
                // Write parameter length and value to file
                bytes = parameter.ToBinary();
                byteCount = bytes.GetLength(0);
            }
            return byteCount;
        }

        /// <summary>
        /// Parameters are read in collection order from the start of the array, and only the first
        /// length bytes count. Parameters past the end of the data keep their current values.
        /// </summary>
        public virtual void BytesToParameters (byte[] byteRepresentation, int length, int groupVersionInFile)
        {
            int arrayIndex = 0;

            bool missingData = false;
            bool extraData = false;

            // Parameters
            int numParams = parameters.Count;
            for (int paramIndex = 0; paramIndex < numParams; paramIndex++)
            {
                // Check for end of data
                if( arrayIndex == length )
                {
                    // The remaining parameters get no bytes. Whether that is an error depends on
                    // the version check below.
                    missingData = true;
                    continue;
                }
                
                // This advances arrayIndex past the bytes consumed. bkUnknown parameters consume
                // nothing.
                BytesToParameter(parameters[paramIndex], byteRepresentation, ref arrayIndex);
            }

            // This is called after values are read but before the version checks, so it still runs
            // when one of those checks throws.
            SetupLoaded(groupVersionInFile);

            // Read opaque value
            int opaqueDataLength = length - arrayIndex;
            // Leftover bytes are kept. For example, length 20 with 14 bytes consumed copies bytes
            // 14 to 19 into a 6-byte opaqueBytes.
            if (opaqueDataLength > 0)
            {
                extraData = true;
                opaqueBytes = new byte[opaqueDataLength];

                for (int i = 0; i < opaqueDataLength; i++)
                {
                    opaqueBytes[i] = byteRepresentation[i + arrayIndex];
                }
            }
            else
            {
                // This drops opaque bytes kept from an earlier read.
                opaqueBytes = emptyByteArray;
            }

            // Check for errors - but ONLY if packet has not upgraded
            // If the _sendGroup is a newer version than the data in _groupSetupInFile then
            // it is ok for new parameters to have been omitted from the file.
            if ( (missingData) && (Version <= groupVersionInFile) )
            {
                // Missing values are tolerated only when this group is newer than the file, e.g.
                // Version 3 reading file version 2. Equal versions throw. Values already read and
                // opaqueBytes stay as set.
                throw new IOException("Missing parameter values in setup with same or later vesion.");
            }

            if ( extraData  && (Version >= groupVersionInFile) )
            {
                // Extra bytes are tolerated only when the file is newer, e.g. Version 2 reading
                // file version 3. Equal versions throw.
                throw new IOException("Extra parameter values found in setup with same or earlier version.");
            }
        
        }

        /// <summary>
        /// None (unknown) parameters are skipped without reading. Other unsupported types throw.
        /// </summary>
        private void BytesToParameter(IParameter parameter, byte[] bytes, ref int arrayIndex)
        {
            // Check if the data in the file can be read properly
            if( parameter.DataType != ParameterDataType.None &&
                DataTypeSupported(parameter) )
            {
                parameter.FromBinary(bytes, ref arrayIndex);
            }
        }

        /// <summary>
        /// Writes one header line for the group, then one indented line per parameter. Undefined
        /// values are shown as text in place of Value.
        /// </summary>
        public void WriteToTextFile(StreamWriter sw)
        {
            // Write group annotation
            sw.Write(" GroupId=" + GroupId + " Version=" + Version +
                " Type=" + this.GetType().ToString() );
            sw.WriteLine();
            foreach( IParameter par in this.Parameters )
            {
                sw.Write("    Name=" + par.Name + " LocalName=" + par.LocalName +
                    " Rank=" + par.Rank + " DataType=" + par.DataType);
                if( par.Undefined )
                {
                    sw.Write(" Value is undefined");
                }
                else
                {
                    sw.Write(" Value=" + par.Value);
                }
                sw.WriteLine();
            }
        }
        
        /// <summary>
        /// Receives the group version found in the file, after the parameter values have been read.
        /// </summary>
        protected abstract void SetupLoaded(int version);
    }
}
