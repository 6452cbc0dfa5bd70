using System;
using NMTStreamer;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using Xunit;

namespace Tests.NMT
{
    /// <summary>The event report type the NMT machine measures with (SetupInfo) against the streamer's band rule (EnmNoiseEventReport).</summary>
    public class NMTEventTypeTests
    {
        static EnmNoiseEventReport Event(EnmNoiseTypes type, int bands)
        {
            return new EnmNoiseEventReport(type, 1, 2, 1, 80f, 1, 80f, 0, 101, 1, 5, 1, 50, 0, new short[bands], new short[101],
                0f, 0f, 0f, 0f, 0f, 80f, 0f, 0f, 0f, EnmNoiseEventReport.TriggerType.LEQ, null, 2);
        }

        /// <summary>Without a server setup the machine's forced octave bands (11) make an event report of the default type, as do third octaves (33);
        /// the plain half-second type takes third octaves only.</summary>
        [Fact]
        public void Default_event_type_takes_the_octave_spectra_the_plain_type_refuses()
        {
            EnmNoiseTypes type = new SetupInfo().noiseEventReportType;
            Assert.Equal(22 * 2, Event(type, 33).ToByteArray().Length - Event(type, 11).ToByteArray().Length);
            Assert.Throws<RankException>(() => Event(EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_TYPE, 11));
            Event(EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_TYPE, 33);
        }
    }
}
