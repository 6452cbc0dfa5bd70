namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// A type of marker in a logging marker file: its type id and its name.
    /// </summary>
    public class MarkerDescriptor
    {
        public byte TypeID { get; set; }
        public string Name { get; set; }
    }
}
