namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Element names of a view in UI.xml, used when a view is read and written back.
	/// </summary>
	public static class Element
	{
		public const string View = "View";
		public const string Name = "Name";
		public const string LocalName = "LocalName";
		public const string Help = "Help";
		public const string LocalHelp = "LocalHelp";
	}
}
