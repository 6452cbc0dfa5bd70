/*
 * Internal contract for concrete tests: a name and a Run method, with no enable flag.
 */
namespace PRIROLOR.BasicEnv.Tools {
    #region ITestCaseImpl

    internal interface ITestCaseImpl {
        void Run(ITestReport testReport, AbortCallback abortCallback);
        string Name { get; }
    } //ITestCaseImpl

    #endregion

}
