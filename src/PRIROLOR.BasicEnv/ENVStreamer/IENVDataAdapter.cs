/*
 * Source side of one transfer as TransferWorker drives it. GetHeader is sent first and the reply
 * goes to OnInit. Fragments from GetFragment(NextFragmentID) are then written while HasData holds,
 * and Close ends it. AdapterID identifies the transfer in CANCEL replies.
 */
using System;

namespace PRIROLOR.BasicEnv.ENVStreamer
{
    public delegate void ProgressChangedHandler (IENVDataAdapter adapter, int progress);

    public interface IENVDataAdapter
    {
        event ProgressChangedHandler TransferProgress;

        uint            FragmentCount   { get; }
        int             FragmentSize    { get; set; }

        Message         GetFragment     (uint fragmentID);
        Message         GetHeader       ();
        uint            NextFragmentID  { get; }
        long            ByteCount       { get; }
        string          Name            { get; }
        bool            HasData         { get; }

        bool OnInit     (InitTransferMessage initMessage);
        void Close      ();

        Guid AdapterID                  { get; }
    }
}
