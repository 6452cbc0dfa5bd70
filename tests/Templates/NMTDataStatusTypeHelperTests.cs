/*
 * Checks how NMTDataStatusTypeHelper.ToDataStatusType sorts EnmNoiseTypes report kinds into
 * NMTDataStatusType categories. The two one-hour report variants share OneHourReport, and the
 * half-second and one-second LEQ2 reports share OneMinuteLeq2Report.
 */
using NMTStreamer;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using Xunit;

namespace Tests.Templates
{
    /// <summary>The NMT data status categories (NMTDataStatusTypeHelper) of the streamer's report kinds.</summary>
    public class NMTDataStatusTypeHelperTests
    {
        [Fact]
        public void VariantsOfOneReportCountAsOneCategory()
        {
            Assert.Equal(NMTDataStatusType.OneHourReport, NMTDataStatusTypeHelper.ToDataStatusType(EnmNoiseTypes.ONE_HOUR_REPORT_TYPE));
            Assert.Equal(NMTDataStatusType.OneHourReport, NMTDataStatusTypeHelper.ToDataStatusType(EnmNoiseTypes.ONE_HOUR_REPORT_SWP27_TYPE));
            Assert.Equal(NMTDataStatusType.OneMinuteLeq2Report, NMTDataStatusTypeHelper.ToDataStatusType(EnmNoiseTypes.LEQ2_HALF_SECOND_REPORT_TYPE));
            Assert.Equal(NMTDataStatusType.OneMinuteLeq2Report, NMTDataStatusTypeHelper.ToDataStatusType(EnmNoiseTypes.LEQ2_ONE_SECOND_REPORT_TYPE));
        }

        [Fact]
        public void KindsWithoutACategoryAreUnknown()
        {
            // A kind outside the mapped reports, such as REALTIME_LEQ, yields Unknown rather than
            // an exception.
            Assert.Equal(NMTDataStatusType.Unknown, NMTDataStatusTypeHelper.ToDataStatusType(EnmNoiseTypes.REALTIME_LEQ));
        }
    }
}
