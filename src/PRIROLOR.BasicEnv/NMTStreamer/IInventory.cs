/*
 * Declares the inventory contract. Execute takes a completion callback, the noise types to
 * inventory and a counting flag, and the callback receives a SortedList of results. Two internal
 * delegates report asynchronous job completions.
 */
using System.Collections;
using System.Collections.Generic;


namespace NMTStreamer
{
    public interface IInventory
    {
        void Execute(InventoryComplete inventoryComplete, List<EnmNoiseTypes> inventoryTypes, bool doCount);
    }

    public delegate void InventoryComplete(SortedList result);

    #region Async callback delegates
    internal delegate void SelectMinTimeBeginJobCompleted(DatastoreJob job, long MinTimeBegin);

    internal delegate void delegateChannelInventoryComplete(InventoryResult result, uint idChannel);
    #endregion
}
