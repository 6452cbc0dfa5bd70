using System;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>远程升级接口</summary>
    [CLSCompliant(false)]
    public interface IRemoteUpgrade : IUpgrade
    {
        /// <summary>开始远程应用升级</summary>
        void Start();
    }
}
