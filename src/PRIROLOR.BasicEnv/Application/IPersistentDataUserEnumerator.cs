using System.Collections;


namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// User enumerator interface
    /// </summary>
    public interface IPersistentDataUserEnumerator : IEnumerator
    {
        /// <summary>
        /// Typed version of IEnumerator.Current.
        /// </summary>
        IPersistentDataUser Current { get; }
    };
}
