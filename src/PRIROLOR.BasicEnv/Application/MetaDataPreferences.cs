namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// One metadata field (numbers 1 to 10) of a project or of the user defaults: its header,
    /// whether it is shown, its type and the value of that type.
    /// </summary>
    public struct MetaDataPreferences
    {
        /// <summary>Number of pick list entries a field can hold.</summary>
        public const int MaxEntryValues = 30;

        public int mdNumber;
        public string mdHeader;
        public MetaDataValue mdValue;
        public MetaDataType mdType;
        public string mdEntryText;
        public int mdEntryNo;
        public string[] mdEntryValues;
        public double mdCurrentNo;
        public int mdCurrentIndex;
        public int mdStep;
        public int mdLowLimit;
        public int mdHighLimit;

        /// <summary>
        /// An undefined, disabled field; its header is the given header followed by the number.
        /// </summary>
        public MetaDataPreferences(int number, string header)
        {
            mdNumber = number;
            mdHeader = header == null || header == "" ? "" : header + " " + number;
            mdValue = MetaDataValue.Disabled;
            mdType = MetaDataType.Undefined;
            mdEntryText = "";
            mdEntryNo = 1;
            mdEntryValues = null;
            mdCurrentNo = 0;
            mdCurrentIndex = 0;
            mdStep = 1;
            mdLowLimit = 0;
            mdHighLimit = 0;
            ResetEntryValues();
        }

        /// <summary>Empties the pick list.</summary>
        public void ResetEntryValues()
        {
            mdEntryValues = new string[MaxEntryValues];
            for (int i = 0; i < MaxEntryValues; i++)
                mdEntryValues[i] = "";
        }

        /// <summary>Makes the field undefined again, keeping its number and header.</summary>
        public void ResetMetaData()
        {
            string header = mdHeader;
            this = new MetaDataPreferences(mdNumber, "");
            mdHeader = header;
        }
    }
}
