/*
 * Result categories and the single logging sink through which tests report. Passed, Warning and
 * Failed are fixed at 0–2, and the remaining values follow as 3–6.
 */
namespace PRIROLOR.BasicEnv.Tools {
    #region TestResult

    public enum TestResult {
        Passed = 0,
        Warning = 1,
        Failed = 2,
        Started,
        Finished,
        Information,
        Always
     } //TestResult

    #endregion   

    #region ITestReport

    public interface ITestReport {
        void Log(TestResult testResult, string description);
    } //ITestReport
 
    #endregion
}
