#region Using directives

using PRIROLOR.Platform.Tools;

#endregion

namespace PRIROLOR.Platform.Data
{
    /// <summary>
    /// Holds the logger shared by the schedulers and their worker threads.
    /// </summary>
    public class Scheduler
    {
        // Logger
        private static Logger logger = Logger.Create(typeof(Scheduler));

        public static Logger Logger
        {
            get
            {
                return logger;
            }
        }
    }

} // End of namespace
