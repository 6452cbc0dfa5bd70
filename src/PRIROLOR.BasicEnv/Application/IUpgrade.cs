using System;
using HttpDownload;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>Definition of the upgrade interface that manage the upgrade process.</summary>
    [CLSCompliant(false)]
    public interface IUpgrade : IDisposable
    {
        #region Properties

        /// <summary>Set URL for the site, which stores the latest upgrade package.</summary>
        string Url { set; }

        #endregion
        #region Methods

        /// <summary>Cancel the whole upgrade process.</summary>
        void Stop();

        /// <summary>Add a listener to be notified about HTTP downloading progress and result.</summary>
        /// <param name="listener">HTTP download information listener.</param>
        [CLSCompliant(false)]
        void AddListener(IHttpDownloadListener listener);

        /// <summary>Start to check "newest" upgrade package at the upgrade site and then start to upgrade.</summary>
        void Start();
        /// <summary>Start new update procedure from G4 stable release.</summary>
        void StartG4();

        #endregion Methods
    }
}
