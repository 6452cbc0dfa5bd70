/*
 * Public test-case contract: a run against a report with an abort callback, a name, and an enable
 * switch.
 */
namespace PRIROLOR.BasicEnv.Tools {
    public delegate bool AbortCallback();

    #region ITestCase

    public interface ITestCase {
        void Run(ITestReport testReport, AbortCallback abortCallback);
        string Name { get; }
        bool Enabled { get; set; }
    } //ITestCase
 
    #endregion
}
