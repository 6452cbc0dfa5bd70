using System;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// One marker of a logging marker file: its type (a MarkerDescriptor's TypeID), its time span
    /// and its value.
    /// </summary>
    public class Marker
    {
        public byte TypeID { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int Value { get; set; }
    }
}
