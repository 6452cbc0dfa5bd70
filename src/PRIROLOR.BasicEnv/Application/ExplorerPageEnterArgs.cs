using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Event class to enter explorer page.
	/// Add as argument to ApplicationController.EnterExplorerPage()
	/// to make it return to the correct node (set ActiveNode).
	/// </summary>
	public class ExplorerPageEnterArgs : PageEnterArgs
	{
		/// <summary>
		/// Null means no node is chosen on the explorer page.
		/// </summary>
		public IPersistentDataNode ActiveNode = null;

		public ExplorerPageEnterArgs(IPersistentDataNode node)
		{
			ActiveNode = node;
		}

		/// <summary>
		/// Each call returns a new object, so callers may change it freely.
		/// </summary>
		public static ExplorerPageEnterArgs Empty
		{
			get
			{
				return new ExplorerPageEnterArgs(null);
			}
		}
	}
}
