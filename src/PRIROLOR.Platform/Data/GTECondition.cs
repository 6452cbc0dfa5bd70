namespace PRIROLOR.Platform.Data
{
	/// <summary> 
	/// Summary description for Conditions.
	/// </summary> 
	public class GTECondition : ICondition
	{
		private IDataControl mIO = null;

		/// <summary>
		/// Returns true if the number of new entries in the IO object is greater than
		/// or equal to the anticipated number.
		/// </summary>
		/// <param name="IO">The IO object to observe.</param>
		/// <param name="NoOfEntries">The number of anticipated new entries in IO</param>
		public GTECondition(IDataControl IO, int NoOfEntries)
		{
			// The threshold and ValueCondition flag are handed to the IO object, which does the
			// test itself. mIO must also implement ICondition, or TestCondition throws
			// InvalidCastException.
			mIO = IO;
			// Tell IO the NoOfEntries Threshold
			IO.EntriesThreshold = NoOfEntries;
			// Let's enable IO to use EntriesThreshold
			IO.ConditionFlags |= ConditionFlags.Entries; // Set the entries flag
		}


		public virtual bool TestCondition()
		{
			return ((ICondition)mIO).TestCondition();
		}

	}
}
