using System;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// The group of the post-processing setup written by the BZ5503 tool, GroupId 59, Version 0. The
    /// template reads it only to find the group in a post-processing setup file; it holds no
    /// parameters of its own.
    /// </summary>
    public class BZ5503PostProcessingParameterGroup : ModelParameterGroup, IDisposable
    {
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public BZ5503PostProcessingParameterGroup(ILocalizationManager lm, bool validation)
            : base(lm)
        {
            GroupId = (int)ParameterGroupId.BZ5503PostProcessingParameterGroupId;
            Version = 0;
        }

        protected override void SetupLoaded(int savedVersion)
        {
        }

        ~BZ5503PostProcessingParameterGroup()
        {
            Dispose(false);
        }
    }
}
