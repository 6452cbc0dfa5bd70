/*
 * Holds the element names read from a template's UI.xml as constants. Each constant's value is the
 * same as its own name, so a lookup only matches elements spelled exactly this way.
 */
namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Element names of the UI.xml description of a template.
    /// </summary>
    public static class XmlTags
    {
        public const string Application = "Application";
        public const string Version = "Version";
        public const string Title = "Title";
        public const string LocalTitle = "LocalTitle";
        public const string PerformanceIndicator = "PerformanceIndicator";
        public const string Active = "Active";
        public const string Status = "Status";
        public const string Type = "Type";
        public const string Task = "Task";
        public const string InternalTask = "InternalTask";
    }
}
