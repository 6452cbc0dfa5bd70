using System;
using System.Collections.Generic;

namespace NMTStreamer
{
    #region Setting job delegate
    /// <summary>
    /// Delegate for SelectSettingJobCompleted
    /// </summary>
    /// <param name="job">Job</param>
    /// <param name="result">Setting class instance</param>
    internal delegate void SelectSettingJobCompleted(DatastoreJob job, Queue<Setting> result);
    #endregion
}
