/*
 * Holds one segment recording taken from a surface's recording file by Copy or Cut, together with
 * its source surface and a state, and writes it at a cursor on a surface with Paste. Copy and Cut
 * open the recording, look up the segment at the cursor and close the file. Paste opens the target
 * recording, creates the segment if it is missing, overwrites it and updates the surface's segment
 * info; after a cut it deletes the source data. Each successful Paste empties the clipboard, so a
 * held segment is pasted once.
 */
using System;
using System.IO;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// This class beamhold the logic of the clipboard. There is a number of segements which can be copied into the clip board.
    /// </summary>
    public class ClipBoard : IDisposable
    {

        #region Member Variables

        protected bool disposed = false;

        /// <summary>
        /// Empty until a successful Copy or Cut; ClearClipBoard and every Paste that returns true
        /// set it back to Empty.
        /// </summary>
        private ClipBoardState state;
        private SegmentRecording clipBoard;
        /// <summary>
        /// Surface the segment came from; Paste compares it by reference to detect pasting back
        /// onto the same surface.
        /// </summary>
        private ISurfaceManager clipBoardSurface;

        #endregion

        #region Constructors

        public ClipBoard()
        {
            ClearClipBoard();
        }

        #endregion

        #region Properties

        public ClipBoardState State { get { return state; } }

        #endregion
        #region Methods

        public void ClearClipBoard()
        {
            clipBoard = null;
            state = ClipBoardState.Empty;
            clipBoardSurface = null;
        }

        /// <summary>
        /// Returns false and keeps the clipboard as it is when nothing is held, the surface has no
        /// recording path or the recording cannot be opened.
        /// </summary>
        public bool Paste(ISurfaceManager surface, int cursor)
        {
            SIRecording recording = null;
            if (clipBoard != null)
            {
                if (!string.IsNullOrEmpty(surface.RecordingPath))
                {
                    recording = SIRecording.GetRecording(surface.RecordingPath, FileMode.Open);
                    if (recording != null)
                    {
                        // Pasting onto the same cursor of the same surface, where the segment
                        // still exists, only empties the clipboard, so a cut in place keeps its
                        // data.
                        if ((clipBoard.Coordinate == cursor) && recording.SearchSegment(cursor) && (surface == clipBoardSurface))
                        {
                            clipBoard = null;
                            state = ClipBoardState.Empty;
                            recording.Close();
                            clipBoardSurface = null;
                            return true;
                        }
                        // The source coordinate is saved before Coordinate is overwritten, because
                        // a cut needs it to delete the original afterward.
                        int aCoordinateVal = clipBoard.Coordinate;
                        clipBoard.Coordinate = cursor;
                        if (!recording.SearchSegment(cursor))
                        {
                            recording.CreateSegment(cursor);
                        }
                        recording.WriteSegmentRecording(clipBoard);
                        recording.Close();
                        surface.SetSegmentInfo(clipBoard, true);

                        // After a cut the old position is deleted unless the segment went back to
                        // the same cursor on the same surface. DeleteData gets true as its second
                        // argument only when source and target surfaces are the same.
                        if (state == ClipBoardState.Cut)
                        {
                            if ((cursor != aCoordinateVal) || (surface != clipBoardSurface))
                            {
                                bool clearTD = false;
                                if ( surface == clipBoardSurface)
                                {
                                    clearTD = true;
                                }
                                clipBoardSurface.DeleteData(aCoordinateVal, clearTD);
                            }
                        }

                        clipBoard = null;
                        state = ClipBoardState.Empty;
                        clipBoardSurface = null;
                        return true;
                    }                    
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false and keeps the earlier clipboard contents when the cursor has no segment;
        /// on success it replaces them.
        /// </summary>
        public bool Copy(ISurfaceManager surface, int cursor)
        {
            SIRecording recording = null;
            if (!string.IsNullOrEmpty(surface.RecordingPath))
            {
                recording = SIRecording.GetRecording(surface.RecordingPath, FileMode.Open);
                if (recording != null)
                {
                    if (!recording.SegmentExist(cursor))
                    {
                        recording.Close();
                        return false;
                    }
                    clipBoard = recording.LookupRecording(cursor);
                    // Copy sets bit 1024 of Status on the held segment, so pasted data carries
                    // that mark; Cut leaves it unset.
                    clipBoard.Status |= 1024;    // Mark the data as Copied
                    recording.Close();
                    state = ClipBoardState.Copy;
                    clipBoardSurface = surface;
                    return true;
                }
            }            
            return false;
        }

        /// <summary>
        /// Works like Copy, but sets the Cut state, which makes the next Paste delete the source
        /// segment.
        /// </summary>
        public bool Cut(ISurfaceManager surface, int cursor)
        {
            SIRecording recording = null;
            if (!string.IsNullOrEmpty(surface.RecordingPath))
            {
                recording = SIRecording.GetRecording(surface.RecordingPath, FileMode.Open);
                if (recording != null)
                {
                    if (!recording.SegmentExist(cursor))
                    {
                        recording.Close();
                        return false;
                    }
                    clipBoard = recording.LookupRecording(cursor);
                    state = ClipBoardState.Cut;
                    recording.Close();
                    clipBoardSurface = surface;
                    return true;
                }
            }
            return false;
        }
        ~ClipBoard()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            this.Dispose(true);
        }

        /// <summary>
        /// Only the explicit Dispose path drops the references; the finalizer path just marks the
        /// object as disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (this)
            {
                if (disposing && !disposed)
                {
                    clipBoardSurface = null;
                    clipBoard = null;
                }
                disposed = true;
            }
        }
        #endregion
    }
}
