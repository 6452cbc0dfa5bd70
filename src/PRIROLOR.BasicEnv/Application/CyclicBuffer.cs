/*
 * Stores change events in a fixed array as a first-in first-out ring, with insert and retrieve
 * positions that wrap at capacity and a count of stored events. Insert and Retrieve rely on the
 * caller to respect Full and Count. Buffer retrieves the oldest event before inserting into a full
 * ring.
 */
namespace PRIROLOR.BasicEnv.Application
{
  /// <summary>
  /// Implements a ring buffer. 
  /// </summary>
  internal class CyclicBuffer
  {
    /// <summary>
    /// Constructor. 
    /// </summary>
    /// <param name="capacity">The maximum number of change events that can be stored</param>
    internal CyclicBuffer(int capacity)
    {
      this.capacity = capacity;
      this.events = new ChangeBase[capacity];
      Clear();
    }

    /// <summary>
    /// Insert a change event at the current add position
    /// </summary>
    /// <param name="change"></param>
    internal void Insert(ChangeBase change)
    {
      events[putIndex] = change;
      inc(ref putIndex);
      ++count;
    }

    /// <summary>
    /// Retrieves a change event from the current get position
    /// </summary>
    /// <returns>The change event at the current get position</returns>
    internal ChangeBase Retrieve()
    {
      ChangeBase change = events[getIndex];
      inc(ref getIndex);
      --count;
      return change;
    }

    /// <summary>
    /// Discards all stored events and reset the add and get position
    /// </summary>
    internal void Clear()
    {
      // Only the positions and the count are reset, so old references stay in the array until they
      // are overwritten.
      putIndex = getIndex = count = 0;
    }
    /// <summary>
    /// The number of valid change events in the buffer
    /// </summary>
    internal int Count
    {
      get { return count; }
    }

    /// <summary>
    /// Returns true if the maximum number of events (capacity) has already been stored
    /// </summary>
    internal bool Full
    {
      get { return count == capacity; }
    }

    private int inc(ref int index)
    {
      // With capacity 3, index 2 becomes 3 and wraps to 0, and the old value 2 is returned.
      int temp = index++;
      if (index == capacity)
        index = 0;
      return temp;
    }


    private ChangeBase[] events;
    private int putIndex; /// current add position
    private int getIndex; /// current get position
    private int count; /// number of valid change events
    private readonly int capacity; /// maximum number of valid change events that can be stored
  }
}
