/*
 * Declares the contract for a grid of measurement segments laid out in rows and columns. It covers
 * a current segment that can be stepped through in StepPattern order or moved up, down, left and
 * right, and per-segment data operations addressed by an int cursor value. It also covers a
 * clipboard behind copy, cut and paste, and file paths for recordings and segment info. The
 * interface holds no state itself, and any order needed between LoadData, ReloadData,
 * SaveSegmentInfos and the recalculation calls is left to implementers.
 */
using System; 
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv 
{
    public interface IGridManager
    {
        #region   grid data

        // basic grid data
        // ---------------
        int    Rows {get; set;}
        int    Columns {get; set;}
        int    Segments {get;}
        int    SegmentRecordings { get; }

        SegmentOrder     StepPattern {get; set;}
        IGridCoordinates CurrentSegment {get; set;}
        IGridCoordinates FirstSegment {get;}
        IGridCoordinates LastSegment { get; }             
        /// <summary>
        /// NextSegment and PreviousSegment each have a parameterless form and a form taking a
        /// cursorUpdate flag, while the four directional moves have no such flag.
        /// </summary>
        IGridCoordinates NextSegment();
        IGridCoordinates NextSegment(bool cursorUpdate);
        IGridCoordinates PreviousSegment();
        IGridCoordinates PreviousSegment(bool cursorUpdate);
        IGridCoordinates AboveSegment();
        IGridCoordinates BelowSegment();
        IGridCoordinates RightSegment();
        IGridCoordinates LeftSegment();
        void             Cursor2Index(int cursorValue);

        /// <summary>
        /// State and SegmentRecording are write-only, so a caller that assigns them must keep its
        /// own reference to read the value back.
        /// </summary>
        SegmentState     State{set;}
        ISegmentRecording SegmentRecording {set;}
        /// <summary>
        /// Segment info can be fetched either by cursor value or by row and column, the two ways
        /// the grid is addressed elsewhere in this interface.
        /// </summary>
        ISegmentInfo     SegmentInfo(int cursorValue);
        ISegmentInfo     SegmentInfo(int row, int columns);

        // static grid data functions
        // ---------------------------

        bool DeleteData(int cursorValue);
        bool CopyData(int cursorValue);
        bool PasteData(int cursorValue);
        bool SaveData(int cursorValue, IParameterCollection parameters);
        bool CutData(int cursorValue);
        bool ModifyData(int cursorValue, IParameterCollection parameters);
        bool ModifyStatus(int cursorValue, Int16 status);
        bool WriteData(int cursorValue, IParameterCollection parameters);
        bool ReadData(int cursorValue, IParameterCollection parameters);

        // operations on clipboard
        // -----------------------
        ClipBoardState ClipBoardState {get;}

        void    ClearClipBoard();

        string RecordingPath {get; set;}
        string SegmentInfoPath {get; set;}

        bool    Exclude(int cursorPosition, bool exclude);
        void    ResetData();
        void    LoadData();
        void    ReloadData();
        void    SaveSegmentInfos();
        void    SetCursorParameter(int row, int column);
        void RecalculateSegmentValues();
        void    RecalculateSurfaceValues();

        // Parameters from recording into grid cursor
        float    SurfaceHeight {get; set;}
        float    SurfaceWidth {get; set;}
        float    SegmentHeight {get; set;}
        float    SegmentWidth {get; set;}

        string     SurfaceName {get; set;}
        string     ImageName {get; set;}
        int[]      ImageSelection {get; set;}

        #endregion
    }
}
