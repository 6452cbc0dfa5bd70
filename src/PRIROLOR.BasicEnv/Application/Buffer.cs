/*
 * Holds change events on their way to a polling client by combining a fixed ring of recent events
 * with a keyed overflow store. When the ring is full, Insert moves the oldest event into the keyed
 * store. There a later event with the same key replaces an earlier one, and the key moves to the
 * end of the pending order. Extract returns pending keyed events first and fills the rest from the
 * ring. All three methods lock the instance.
 */
using System;
using System.Collections;
using PRIROLOR.Platform.Communication;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application
{
  /// <summary>
  /// Implements a buffer of change events where a new event can replace an older event.
  /// </summary>
  internal class Buffer
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="capacity">The maximum number of change events that can be stored</param>
    internal Buffer(int capacity)
    {
      changes = new CyclicBuffer(capacity);
      key2change = new Hashtable();
      keys = new ArrayList();
    }

    /// <summary>
    /// Forms a unique integer key for a change event to describe if it is going to
    /// replace an already stored event.
    /// </summary>
    /// <param name="change"></param>
    /// <returns>The integer key</returns>
    private int toKey(ChangeBase change)
    {
      int key;
      ParameterChangeBase p = change as ParameterChangeBase;
      if (p != null)
      {
        // Part fills the low bits, collection is shifted by 5 and nameIndex by 7. For nameIndex 3,
        // collection 1 and part 4 the key is 384 | 32 | 4 = 420.
        key = p.nameIndex << 7 | p.collection << 5 | p.part;
      }
      else
      {
        TemplateName tn = change as TemplateName;
        if (tn != null)
        {
          // All template-name events share one key, so only the most recent one that overflowed
          // the ring is kept.
          key = -1;
        }
        else
          throw new Exception("Unidentified ChangeBase object");
      }
      return key;
    }

    /// <summary>
    /// Enter a change event into the ring buffer. 
    /// </summary>
    /// <param name="change"></param>
    internal void Insert(ChangeBase change)
    {
      lock (this)
      {
        if (changes.Full == true)
        {
          ChangeBase oldest = changes.Retrieve();
          int key = toKey(oldest);
          key2change[key] = oldest;
          // Removing and then re-adding moves a repeated key to the end, so Extract returns keys
          // in the order they last overflowed.
          keys.Remove(key);
          keys.Add(key);
        }
        changes.Insert(change);
      }
    }

    /// <summary>
    /// Extracts up to a maximum number of change events from the ring buffer
    /// </summary>
    /// <param name="max">The maximum number of change events to extract</param>
    /// <returns></returns>
    internal ChangeBase[] Extract(int max)
    {
      ChangeBase[] buffer;
      lock (this)
      {
        // With 1 pending key, max 4 and 10 events in the ring, c is 1 and d is 3. Three ring
        // events are taken and 4 events come back.
        int c = keys.Count > max ? max : keys.Count;
        int d = max - c;
        int freshChangesCount = changes.Count > d ? d : changes.Count;

        int n = c + freshChangesCount;
        buffer = new ChangeBase[n];
        for (int i = 0; i < n; ++i)
          buffer[i] = i < c ? (ChangeBase)key2change[keys[i]] : changes.Retrieve();
        // Only the key list is trimmed and the hashtable keeps its entries. A key that overflows
        // again later points at the newest event.
        keys.RemoveRange(0, c);
      }
      return buffer;
    }

    /// <summary>
    /// Discards all stored events and reset the buffer
    /// </summary>
    internal void Clear()
    {
      lock (this)
      {
        changes.Clear();
        key2change.Clear();
        keys.Clear();
      }
    }


    private CyclicBuffer changes; /// The oflast events bserved, can not be overwritten until extracted
    private Hashtable key2change; /// Hashtable mapping keys to objects, the last entry for each key is maintained and can be overwritten by a new change event
    private ArrayList keys; /// The keys corresponding to objects stored in the hash table

  }
}
