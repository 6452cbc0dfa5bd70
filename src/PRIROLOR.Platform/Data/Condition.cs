/*
 * A condition that always passes; it also owns the shared logger that GTCondition uses for its
 * trace output.
 */
#region Using directives

using PRIROLOR.Platform.Tools;

#endregion

namespace PRIROLOR.Platform.Data
{
    /// <summary> 
    /// Summary description for Conditions.
    /// </summary> 
    public class Condition : ICondition
    {
        public Condition()
        {
        }

        /// <summary>
        /// Derived conditions override this. The base never blocks a handler from becoming ready.
        /// </summary>
        public virtual bool TestCondition()
        {
            return true;
        }

        // Logger
        private static Logger logger = Logger.Create(typeof(Condition));
        
        public static Logger Logger
        {
            get
            {
                return logger;
            }
        }
    }

} // End of namespace
