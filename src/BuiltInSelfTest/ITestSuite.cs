/*
 * Public suite contract: run all cases, count them, and look up a case by position or by its Name.
 */
namespace PRIROLOR.BasicEnv.Tools {
    #region ITestSuite

    public interface ITestSuite {
        void Run(ITestReport testReport, AbortCallback abortCallback);
        string Name { get; }
        int Count { get; }
        ITestCase this [int index] { get;}
        ITestCase this [string name] { get;}
    }  //ITestSuite

    #endregion
}
