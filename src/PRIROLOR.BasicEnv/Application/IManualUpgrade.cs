/*
 * Declares a manually started, disposable upgrade contract built on IUpgrade.
 */
using System;

namespace PRIROLOR.BasicEnv.Application
{
    ///<summary>应用补丁升级</summary>
    [CLSCompliant(false)]
    public interface IManualUpgrade : IUpgrade, IDisposable
    {
        /// <summary>
        /// Begins the upgrade; the interface does not say how it reports completion.
        /// </summary>
        void Start();
    }
}
