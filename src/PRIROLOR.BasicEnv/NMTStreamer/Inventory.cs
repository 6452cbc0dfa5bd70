/*
 * Builds an inventory of per-noise-type results by working through a queue of types one at a time.
 * Execute copies the requested types, takes a snapshot of the current upload settings and calls
 * next. next removes the front type and either enqueues a datastore counting job or produces a
 * result at once. channelInventoryComplete stores each result under its type and calls next again,
 * so the loop runs through callbacks until the queue is empty and the caller's callback fires. On
 * any exception the running flag is cleared, the partial results are delivered and the exception
 * is rethrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelroRen;

namespace NMTStreamer
{

    internal class Inventory : IInventory
    {
        private IDatastore m_datastore;

        /// <summary>
        /// Work queue of types still to process; the front element is removed on each step.
        /// </summary>
        private List<EnmNoiseTypes> m_types;
        private SortedList m_inventoryResult;

        private InventoryComplete m_fInventoryComplete;
        /// <summary>
        /// Guards against a second Execute starting while callbacks from the first are still
        /// pending.
        /// </summary>
        private bool m_running;

        private bool m_doCount;

        private IMeasurementUploadStatus m_measurementUploadStatus;
        private MeasurementUploadSetting m_currentMeasurementUploadSettings;

        #region construction

        public Inventory(IDatastore ds, IMeasurementUploadStatus us)
        {
            m_datastore = ds;

            m_types = new List<EnmNoiseTypes>();
            m_inventoryResult = new SortedList();
            m_running = false;
            m_doCount = true;

            m_measurementUploadStatus = us;
        }
        
        #endregion

        #region implementation test
        /// <summary>
        /// With an empty queue, this delivers the results and ends the run; otherwise it advances
        /// by exactly one type.
        /// </summary>
        private void next()
        {
            if (m_types.Count == 0)
            {
                m_fInventoryComplete(m_inventoryResult);
                m_running = false;
                FileLog.WriteLine(this, "Done");
                return;
            }

            EnmNoiseTypes t = m_types[0];
            m_types.RemoveAt(0);

            // Without upload settings, the result has MaxValue placeholder counts and Active
            // false, because channelInventoryComplete only overrides Active when settings exist.
            if (m_currentMeasurementUploadSettings == null)
            {
                channelInventoryComplete(new InventoryResult(UInt32.MaxValue, UInt32.MaxValue, false), (uint)t);

                return;
            }


            // With counting, the result arrives later through the job's callback; without it, next
            // and channelInventoryComplete recurse synchronously, one level per type.
            if (m_doCount)
                m_datastore.Enqueue(new TemporalDataInventoryJob(new delegateChannelInventoryComplete(channelInventoryComplete), (uint)t, m_currentMeasurementUploadSettings.TimeBegin, m_currentMeasurementUploadSettings.TimeEnd));
            else
                channelInventoryComplete(new InventoryResult(UInt32.MaxValue, UInt32.MaxValue, m_currentMeasurementUploadSettings.GetUploadStatus(t)), (uint)t);
        }
        #endregion

        #region Execute
        void IInventory.Execute(InventoryComplete inventoryComplete, List<EnmNoiseTypes> inventoryTypes, bool doCount)
        {
            #region argument check
            // This check sits outside the try so that a rejected call cannot clear m_running or
            // fire the callback of the run already in progress.
            if (m_running)
            {
                throw new ArgumentException("Inventory is already running");
            }
            #endregion

            try
            {
                #region argument check
                if (inventoryComplete == null)
                {
                    throw new NullReferenceException("inventoryComplete");
                }

                // The callback is stored before inventoryTypes is checked so that the catch block
                // can still report to it.
                m_fInventoryComplete = inventoryComplete;

                if (inventoryTypes == null)
                {
                    throw new NullReferenceException("inventoryTypes");
                }
                #endregion

                m_running = true;
                m_doCount = doCount;

                FileLog.WriteLine(this, "Starting");

                // The instance is reused across runs, so the previous queue and results are
                // discarded here.
                m_types.Clear();
                m_inventoryResult.Clear();
                // The types are copied under the caller's SyncRoot so that later changes to the
                // caller's list do not affect this run.
                lock (((ICollection)inventoryTypes).SyncRoot)
                {
                    foreach (EnmNoiseTypes t in inventoryTypes)
                    {
                        m_types.Add(t);
                    }
                }

                // One settings snapshot serves the whole run, including the Active lookups in
                // channelInventoryComplete.
                m_currentMeasurementUploadSettings = m_measurementUploadStatus.GetCurrent();

                next();
            }
            catch (Exception e)
            {
                m_running = false;
                m_fInventoryComplete(m_inventoryResult);
                FileLog.WriteLine(this, e.ToString());
                throw;
            }
        }
        #endregion

        #region channelInventoryComplete

        /// <summary>
        /// Records one type's result and drives the next step. A duplicate type in the request
        /// makes SortedList.Add throw, which ends the run with partial results.
        /// </summary>
        private void channelInventoryComplete(InventoryResult ir, uint idChannel)
        {
            try
            {
                UInt32 id = idChannel;
                if (!Enum.IsDefined(typeof(EnmNoiseTypes), id))
                {
                    throw new ArgumentException("Unexpected inventory channel id");
                }
                EnmNoiseTypes t = (EnmNoiseTypes)id;
                if (m_currentMeasurementUploadSettings != null)
                {
                    ir.Active = m_currentMeasurementUploadSettings.GetUploadStatus(t);
                }

                m_inventoryResult.Add(t, ir);

                next();
            }
            catch (Exception e)
            {
                m_running = false;
                m_fInventoryComplete(m_inventoryResult);
                FileLog.WriteLine(this, e.ToString());
                throw;
            }
        }
        #endregion
    }

    /// <summary>
    /// Holds per-type counts and upload status. Active is settable so that it can be filled in
    /// after the counts arrive.
    /// </summary>
    public class InventoryResult
    {
        private uint m_Uncommitted;
        private uint m_Total;
        private bool m_Active;


        public InventoryResult(uint u, uint t, bool active)
        {
            m_Uncommitted = u;
            m_Total = t;
            m_Active = active;
        }
        public uint Uncommitted
        {
            get { return m_Uncommitted; }
        }
        public uint Total
        {
            get { return m_Total; }
        }
        public bool Active
        {
            get { return m_Active; }
            set { m_Active = value; }
        }
    }

    /// <summary>
    /// Orders longs in descending order: Compare(5, 3) returns -1, so 5 sorts before 3.
    /// </summary>
    internal class NewestFirstComparer : IComparer<long>
    {

        #region IComparer<long> Members

        int IComparer<long>.Compare(long x, long y)
        {
            if (x == y)
                return 0;
            else if (x < y)
                return 1;
            else
                return -1;
        }

        #endregion
    }

}
