using System;

namespace MelroRen
{
    /// <summary>
    /// Builds the terminal id from the analyzer identity: type in the first field, sub type in the
    /// second, serial number (little-endian) in the last eight bytes.
    /// </summary>
    internal class ResourceGuidGenerator
    {
        private uint m_type;
        private char m_subType;
        private ulong m_serialNumber;

        private ResourceGuidGenerator(uint type, char subType, ulong serialNumber)
        {
            m_type = type;
            m_subType = subType;
            m_serialNumber = serialNumber;
        }

        public static ResourceGuidGenerator Encode(uint type, char subType, ulong serialNumber)
        {
            return new ResourceGuidGenerator(type, subType, serialNumber);
        }

        public Guid ToGuid()
        {
            return new Guid((int)m_type, (short)m_subType, 0, BitConverter.GetBytes(m_serialNumber));
        }
    }
}
