/*
 * Callback signature that receives the DatastoreJob it refers to and returns nothing.
 */
namespace NMTStreamer
{
    public delegate void JobCompleted(DatastoreJob job);
}
