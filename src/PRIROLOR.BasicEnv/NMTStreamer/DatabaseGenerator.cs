/*
 * Fills a datastore with synthetic noise reports, one simulated minute at a time, across a window
 * around the current time. The constructor builds a StreamerManager and takes its noise
 * acquisition; Generate pushes constant-valued reports through it and enqueues update jobs. After
 * each minute it waits for the datastore to go idle, so each minute is handled before the next.
 * Once per simulated hour it also enqueues a delete job and select jobs. Close shuts the manager
 * down and should come last.
 */
using System;
using System.Collections.Generic;
namespace NMTStreamer
{
    public class DatabaseGenerator
    {
        private INoiseAcquisition m_na;
        private StreamerManager m_streamerManager;

        public DatabaseGenerator(string path)
        {
            String pathToDatastore = path + @"\temporaldata.db";
            // The manager supplies both m_na, where reports are pushed, and the datastore that
            // receives the jobs.
            m_streamerManager = new StreamerManager("dummy", 0, @"dummy", 0, 'A', 0, path, null, null, false, 0, true);
            m_na = m_streamerManager.GetNoiseAcquisition();
        }

        /// <summary>
        /// Both spans must be positive or ArgumentException is thrown. For example, 1 and 1 give a
        /// 2-day window, which is 2880 minute steps grouped into 48 hour passes.
        /// </summary>
        public void Generate(double daysBeforeNow, double daysAfterNow)
        {
            if (daysBeforeNow <= 0)
            {
                throw new ArgumentException("daysBeforeNow");
            }
            if (daysAfterNow <= 0)
            {
                throw new ArgumentException("daysAfterNow");
            }

            // Reduce the resolution of the now time because it will be converted back to ticks again below
            // and the resolution provided by the converter is one minute
            DateTime now = DateTime.UtcNow;

            long ticks = now.Ticks;
            // 600,000,000 ticks is 60 s, so 12:34:56.789 becomes 12:34:00.000, and every later
            // iter lands on a whole minute.
            ticks = ticks - (ticks % 600000000L);

            DateTime timeStart = new DateTime(ticks, DateTimeKind.Utc).AddDays(-daysBeforeNow);
            DateTime timeStop = new DateTime(ticks, DateTimeKind.Utc).AddDays(daysAfterNow);

            DateTime iter = timeStart;

            TimeSpan total = (timeStop - timeStart);

            Console.WriteLine("Time start {0}, time stop {1}", timeStart, timeStop);
            Console.WriteLine("Total time {0}", total);

            while (iter < timeStop)
            {
                // Counts simulated hours within a 24-hour block. It restarts at 0 on each pass of
                // the outer while loop, so it tracks elapsed generated time, not the clock hour of
                // iter.
                for (int hours = 0; hours < 24 && iter < timeStop; ++hours)
                {
                    DateTime iterDataStart = DateTime.UtcNow;

                    for (int min = 0; min < 30 && iter < timeStop; ++min)
                    {
                        GenerateSplLeq(iter);
                        GenerateSpectra(iter);
                        // Channel ids 72, 73 and 62 are each updated at the same minute tick with
                        // the same last argument.
                        m_streamerManager.GetDatastore().Enqueue(new UpdateTemporalDataJob(UpdateJobCompleted, 72u, iter.Ticks, 2u));
                        m_streamerManager.GetDatastore().Enqueue(new UpdateTemporalDataJob(UpdateJobCompleted, 73u, iter.Ticks, 2u));
                        m_streamerManager.GetDatastore().Enqueue(new UpdateTemporalDataJob(UpdateJobCompleted, 62u, iter.Ticks, 2u));
                        iter = iter.AddMinutes(1);

                        // Blocks until the datastore reports it is idle. This also drains the
                        // delete and select jobs queued at the end of the previous hour.
                        Wait();
                    }

                    // Sent when iter has moved 30 minutes past the start of the hour; the report
                    // covers the next half hour. If the window ended early, it is still sent at
                    // the last iter.
                    GenerateShort(iter);
                    for (int min = 30; min < 60 && iter < timeStop; ++min)
                    {
                        GenerateSplLeq(iter);
                        GenerateSpectra(iter);
                        m_streamerManager.GetDatastore().Enqueue(new UpdateTemporalDataJob(UpdateJobCompleted, 72u, iter.Ticks, 2u));
                        m_streamerManager.GetDatastore().Enqueue(new UpdateTemporalDataJob(UpdateJobCompleted, 73u, iter.Ticks, 2u));
                        m_streamerManager.GetDatastore().Enqueue(new UpdateTemporalDataJob(UpdateJobCompleted, 62u, iter.Ticks, 2u));
                        iter = iter.AddMinutes(1);

                        Wait();
                    }

                    GenerateShort(iter);
                    // iter is now one hour past the start of the hour, and the report covers the
                    // hour that follows it.
                    GenerateOneHour(iter);

                    // hours runs 0 to 23 within the block, so a calibration report is added every
                    // six simulated hours.
                    switch (hours)
                    {
                        case 0:
                        case 6:
                        case 12:
                        case 18:
                            GenerateCalibration(iter);
                            break;
                    }

                    FileLog.WriteLine(this, "Enqueueing temporaldata delete job");
                    // Data more than two days older than the current simulated time is removed
                    // each hour, so older simulated data is pruned as the run goes on.
                    DateTime deleteTime = iter.AddDays(-2);
                    m_streamerManager.GetDatastore().Enqueue(new DeleteTemporalDataJob(DeleteJobCompleted, deleteTime));

                    // Ten identical selects of the last five minutes on channel 72 are queued and
                    // not awaited here. Their results reach _SelectJobCompleted.
                    for (int i = 0; i < 10; ++i)
                    {
                        m_streamerManager.GetDatastore().Enqueue(new SelectTemporalDataJob(_SelectJobCompleted, 72u, iter.AddMinutes(-5).Ticks, iter.Ticks, false, 10u));
                    }

                    TimeSpan completed = iter - timeStart;
                    // With a 2-day total, after the first hour this gives 3600 / 172800 × 100 ≈
                    // 2.1%.
                    double percent = (completed.TotalSeconds / total.TotalSeconds) * 100.0;

                    Console.WriteLine("Time completed {0}, Percent completed {1:F1}%", completed, percent);
                }
            }
        }

        public void Close()
        {
            m_streamerManager.Close();
        }

        protected void DeleteJobCompleted(DatastoreJob job)
        {
        }

        protected void UpdateJobCompleted(DatastoreJob job)
        {
            // This callback is passed only to UpdateTemporalDataJob instances, so the cast
            // matches.
            UpdateTemporalDataJob updateJob = (UpdateTemporalDataJob)job;
            FileLog.WriteLine(this, String.Format("Update completed. Id {0}, Time {1}", updateJob.IdChannel, FileLog.DateTimeToString(updateJob.TimeBegin)));
        }

        private void _SelectJobCompleted(DatastoreJob job, Queue<TemporalDataEntry> result)
        {
            FileLog.WriteLine(this, String.Format("Selected {0}", result.Count));
        }

        /// <summary>
        /// Polls every 10 ms with no timeout, so it returns only when DatastoreWorking is false.
        /// </summary>
        protected void Wait()
        {
            while (m_streamerManager.DatastoreWorking())
            {
                System.Threading.Thread.Sleep(10);
            }
        }


        /// <summary>
        /// Two separate arrays of ValueSize (120) entries, each set to 50, are pushed as the LEQ
        /// and SPL one-minute reports for the same start time.
        /// </summary>
        protected void GenerateSplLeq(DateTime timeStart)
        {
            short[] sarray = new short[EnmOneMinLeqSplReport.ValueSize];
            for (int i = 0; i < EnmOneMinLeqSplReport.ValueSize; ++i)
            {
                sarray[i] = 50;
            }

            EnmOneMinLeqSplReport report = new EnmOneMinLeqSplReport(timeStart.Ticks, sarray);
            m_na.PushData(EnmNoiseTypes.LEQ_ONE_MIN_REPORT_TYPE, report);

            short[] sarray2 = new short[EnmOneMinLeqSplReport.ValueSize];
            for (int i = 0; i < EnmOneMinLeqSplReport.ValueSize; ++i)
            {
                sarray2[i] = 50;
            }

            EnmOneMinLeqSplReport report2 = new EnmOneMinLeqSplReport(timeStart.Ticks, sarray2);
            m_na.PushData(EnmNoiseTypes.SPL_ONE_MIN_REPORT_TYPE, report2);
        }

        protected void GenerateSpectra(DateTime timeStart)
        {
            // A 120 by 33 grid with every cell set to 420.
            short[,] sarray = new short[120, 33];
            for (int row = 0; row < sarray.GetLength(0); ++row)
            {
                for (int col = 0; col < sarray.GetLength(1); ++col)
                {
                    sarray[row, col] = 420;
                }
            }

            EnmSpectraReport report = new EnmSpectraReport(timeStart.Ticks, sarray);
            m_na.PushData(EnmNoiseTypes.SPECTRA_ONE_MIN_REPORT_TYPE, report);
        }

        protected void GenerateOneHour(DateTime timeStart)
        {
            short[] sarray = new short[EnmOneHourReport.DistributionDimension0];
            for (int i = 0; i < EnmOneHourReport.DistributionDimension0; ++i)
            {
                sarray[i] = 42;
            }

            // End time is the start plus one hour. The remaining float and bool arguments are
            // constants.
            EnmOneHourReport report = new EnmOneHourReport(timeStart.Ticks, new DateTime(timeStart.Ticks, DateTimeKind.Utc).AddHours(1).Ticks,
                sarray, (float)10.1, (float)10.2, (float)10.3, (float)10.4, (float)10.5, (float)10.6, (float)10.7, (float)10.8, (float)10.9, (float)20.0, (float)20.1, (float)20.2, false);
            m_na.PushData(EnmNoiseTypes.ONE_HOUR_REPORT_TYPE, report);
        }

        protected void GenerateCalibration(DateTime timeStart)
        {
            EnmCalibrationReport report = new EnmCalibrationReport(timeStart.Ticks, (float)42.0, (float)43.0, (float)44.0, (float)45.0);
            m_na.PushData(EnmNoiseTypes.CALIBRATION_REPORT_TYPE, report);
        }

        protected void GenerateShort(DateTime timeStart)
        {
            float[] sarray1 = new float[EnmShortReport.ArrayDimension0];
            short[] sarray = new short[EnmShortReport.ArrayDimension0];
            // Ramps upward from 10: index 3 holds 13.0f in the float array and 13 in the short
            // array.
            for (int i = 0; i < EnmShortReport.ArrayDimension0; ++i)
            {
                sarray1[i] = (float)10.0 + i;
                sarray[i] = (short)(10 + i);
            }

            // End time is the start plus 0.5 h, which is 18,000,000,000 ticks.
            EnmShortReport report = new EnmShortReport(timeStart.Ticks, new DateTime(timeStart.Ticks, DateTimeKind.Utc).AddHours(0.5).Ticks, sarray1, sarray, 50, 51, 52);
            m_na.PushData(EnmNoiseTypes.SHORT_REPORT_TYPE, report);
        }
    }
}
