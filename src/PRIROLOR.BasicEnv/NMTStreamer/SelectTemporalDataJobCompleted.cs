/*
 * Internal callback signature passing a DatastoreJob together with its TemporalDataEntry results
 * as a first-in-first-out Queue.
 */
using System.Collections.Generic;

namespace NMTStreamer
{
    internal delegate void SelectTemporalDataJobCompleted(DatastoreJob job, Queue<TemporalDataEntry> result);
}
