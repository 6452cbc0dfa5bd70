#region Using directives

using PRIROLOR.Platform.Tools;

#endregion
namespace PRIROLOR.Platform.Data
{
    /// <summary> 
    /// Summary description for Conditions.
    /// </summary> 
    public class GTCondition : ICondition
    {
        /// <summary>
        /// The limit is exclusive: TestCondition needs more than mNoOfEntries entries in the
        /// window.
        /// </summary>
        private int mNoOfEntries = 0;
        private IDataControl mIO = null;

        /// <summary>
        /// Returns true if the number of new entries in the IO object is greater than
        /// anticipated.
        /// </summary>
        /// <param name="IO">The IO object to observe.</param>
        /// <param name="NoOfEntries">The number of anticipated new entries in IO</param>
        public GTCondition(IDataControl IO, int NoOfEntries)
        {
            mIO = IO;
            mNoOfEntries = NoOfEntries;
        }

        /// <summary>
        /// True only when the window holds strictly more entries than the limit. With a limit of 4,
        /// at least five entries are needed.
        /// </summary>
        public virtual bool TestCondition()
        {
            // Returns the number of new entries
            long nNewEntries = mIO.WindowLength;
            // The trace is written only when verbose tracing is on.
            if (Condition.Logger.TraceVerbose)
                Condition.Logger.Log("GTCondition - Number: {0}, Limit: {1}", nNewEntries, mNoOfEntries);
            return (nNewEntries > mNoOfEntries);
        }


    }
}
