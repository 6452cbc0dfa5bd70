/*
 * Tracks a cursor over a rows-by-columns grid of measurement segments. It keeps one ISegmentInfo
 * per cell in a SegmentInfos collection that is read from and written to XML, while recorded data
 * lives in a separate SIRecording file. A linear step index, currentIndex, is turned into a row
 * and column by the selected SegmentOrder. The cursor is stored in the model's "GridCursor" setup
 * parameter as a packed integer, row in the upper 16 bits and column in the lower 16. Each edit
 * opens the recording file, changes it, closes it, stores the resulting info in its cell and
 * publishes the changed cells by putting an ISegmentInfo array into the "SegmentState" parameter's
 * UserObject and then setting its Value to true. RecordingPath must be set before the data
 * operations, which otherwise return false or 0.
 */
using System.IO;
using PRIROLOR.Platform.Utility;

#pragma warning disable 1591

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{    
   /// <summary>
   /// Implements IGridManager explicitly, so its members are reached only through the interface;
   /// they forward to the private underscore methods, which hold the logic and share the fields at
   /// the end of the class.
   /// </summary>
   public class GridManager : IGridManager
   {
      #region Constructors
      
      /// <summary>
      /// Binds no model, no setup parameters and no SegmentInfos collection; _SetCursorParameter
      /// returns at once on such an instance because parameterCursor stays null.
      /// </summary>
      public GridManager()
      {
      }
      
      /// <summary>
      /// Keeps the 1-by-1 size from the field initializers, binds the cursor and segment-state
      /// parameters by name and builds an empty collection for that size.
      /// </summary>
      public GridManager( IModel model )
      {
         this.model = model;
         // parameterCursor holds the packed row and column of the cursor; parameterSegmentState is
         // the channel through which changed cells are published.
         parameterCursor = model.SetupParameters[ "GridCursor" ];
         parameterSegmentState = model.SetupParameters[ "SegmentState" ]; 
         currentIndex = 0;
         _Initialize();
      }

      /// <summary>
      /// Same as the model-only constructor, but the grid is sized first so _Initialize builds the
      /// collection with these dimensions; the short arguments widen into the int fields.
      /// </summary>
      public GridManager( short rows, short columns, IModel model )
      {
         this.model = model;
         this.rows = rows;
         this.columns = columns;
         parameterCursor = model.SetupParameters[ "GridCursor" ];
         parameterSegmentState = model.SetupParameters[ "SegmentState" ]; 
         currentIndex = 0;
         _Initialize();
      }
      #endregion
     
      #region IGridManager members
      
      int IGridManager.Rows
      {
         get
         {
            return rows;
         }
         set
         {
            // Writes are ignored while init is true, which is only during
            // _UpdateSurfaceParameters; otherwise the collection is rebuilt for the new size
            // through _Initialize.
            if( !init )
            {
               rows = value;
               _Initialize();
            }
         }
      }   
      
      int IGridManager.Columns
      {
         get
         {
            return columns;
         }
         set
         {
            // Same guard and rebuild as the Rows setter.
            if( !init )
            {
               columns = value;
               _Initialize();
            }
         }
      }

      int IGridManager.Segments
      {
         get
         {
            // Counts all cells; 3 rows by 4 columns gives 12, which is also the range 0..11 of the
            // step index used by the navigation methods.
            return rows*columns;
         }
      }      
      
      int IGridManager.SegmentRecordings
      {
         get
         {
            // Opens the recording file to count its segments; with no recording path set it
            // returns 0 without touching the file system.
            return _NumberOfSegmentRecordings();
         }
      }      

      SegmentOrder IGridManager.StepPattern
      {
         set
         {
            // Changing the pattern does not touch currentIndex, so the same index then maps to a
            // different cell.
            segmentOrder = value;
         }
         get
         {
            return segmentOrder;
         }
      }
      
      IGridCoordinates IGridManager.CurrentSegment
      {
         get
         {   
            int row;
            int column;
            // Translates currentIndex through the current step pattern, so the result follows
            // StepPattern.
            _GetRowAndColumnFromIndex( out row, out column, currentIndex );
            return new GridCoordinates( row, column );
         }
         set
         {
            int row;
            int column;
            // Before moving, the cell being left gets a SegmentInfo if it has none; then the index
            // is recomputed for the target cell and the cursor parameter is moved, which also
            // carries the shown state to the new cell.
            _GetRowAndColumnFromIndex( out row, out column, currentIndex );
            if( segmentInfos[ row, column ] == null )
            {
               // new segment info
               segmentInfos[ row, column ] = new SegmentInfo( (short)row, (short)column );
            }
            _GetIndexFromRowAndColumn( out currentIndex, value.Row, value.Column );
            _SetCursorParameter( (short)value.Row, (short)value.Column );
         }
      }

      IGridCoordinates IGridManager.FirstSegment
      {
         get
         {
            int row;
            int column;
            // Step index 0 is the first cell of the pattern; with Horz_RL_BT that is row 0, column
            // 0.
            _GetRowAndColumnFromIndex( out row, out column, 0 );
            return new GridCoordinates( row, column );
         }
      }

      IGridCoordinates IGridManager.LastSegment
      {
         get
         {
            int row;
            int column;
            // The last step index is rows*columns-1; with Horz_RL_BT on 3 by 4 that is 11, which
            // maps to row 2, column 3.
            _GetRowAndColumnFromIndex( out row, out column, rows*columns-1 );
            return new GridCoordinates( row, column );
         }
      }

      IGridCoordinates IGridManager.NextSegment( bool cursorUpdate )
      {
         // Passing false moves currentIndex but leaves the cursor parameter as it is, so no state
         // is moved and nothing is published.
         return _NextSegment( cursorUpdate );
      }
      
      IGridCoordinates IGridManager.NextSegment()
      {
         // The parameterless overloads always update the cursor parameter.
         return _NextSegment( true );
      }
      
      IGridCoordinates IGridManager.PreviousSegment( bool cursorUpdate )
      {
         return _PreviousSegment( cursorUpdate );
      }
      
      IGridCoordinates IGridManager.PreviousSegment()
      {
         return _PreviousSegment( true );
      }
      
      IGridCoordinates IGridManager.AboveSegment()
      {
         // Unlike NextSegment and PreviousSegment, the four directional moves change currentIndex
         // only and never update the cursor parameter.
         return _AboveSegment();
      }
      
      IGridCoordinates IGridManager.BelowSegment()
      {
         return _BelowSegment();
      }
      
      IGridCoordinates IGridManager.RightSegment()
      {
         return _RightSegment();
      }

      IGridCoordinates IGridManager.LeftSegment()
      {
         return _LeftSegment();
      }

   void IGridManager.Cursor2Index( int cursorValue )
      {
         short upper;
         short lower;
         // Sets currentIndex from a packed cursor value without updating the cursor parameter or
         // publishing; 131075 unpacks to row 2, column 3.
         UnpackInteger( cursorValue, out upper, out lower );
         _GetIndexFromRowAndColumn( out currentIndex, upper, lower );
      }
      
      string IGridManager.RecordingPath
      {
         set
         {
            // Setting the path also empties the clipboard and creates an empty recording file when
            // none exists at that path.
            _SetRecordingPath( value );
         }
         get
         {
            return recordingPath;
         }
      }
      
      
      string IGridManager.SegmentInfoPath
      {
         set
         {
            // The path is kept by the SegmentInfos collection itself and used by its ReadXML and
            // WriteXML.
            segmentInfos.Path = value;
         }
         get
         {
            return segmentInfos.Path;
         }
      }            
      
      SegmentState IGridManager.State
      {
         set
         {
            // Works on the cell named by the cursor parameter, not on the cell at currentIndex.
            _SetState( value );
         }
      }

      ISegmentRecording IGridManager.SegmentRecording
      {
         set
         {
            // Stores info built from the recording in its cell without publishing it.
            _SetSegmentInfo( value );
         }
      }      
      
      ClipBoardState IGridManager.ClipBoardState
      {
         get
         {
            // Tells whether the clipboard is empty or holds a copied or a cut recording.
            return clipBoardState;
         }
      }
      
      ISegmentInfo IGridManager.SegmentInfo( int cursorValue )
      {
         // Returns null for a cell that has no info yet.
         return _GetSegmentInfo( cursorValue );
      }
      
      ISegmentInfo IGridManager.SegmentInfo( int row, int columns )
      {
         // Packs row and column into one cursor value first; row 1, column 2 gives 65538, which
         // the lookup unpacks again.
         return _GetSegmentInfo( PackInteger( (short) row, (short) columns ));
      }
            
      void IGridManager.ClearClipBoard()
      {
         _ClearClipBoard();
      }
            
      bool IGridManager.DeleteData( int cursorValue )
      {
         return _DeleteData( cursorValue );
      }
            
      bool IGridManager.CopyData( int cursorValue )
      {
         return _CopyData( cursorValue );
      }
            
      bool IGridManager.CutData( int cursorValue )
      {
         return _CutData( cursorValue );
      }

      bool IGridManager.PasteData( int cursorValue )
      {
         return _PasteData( cursorValue );
      }
            
      bool IGridManager.SaveData( int cursorValue, IParameterCollection paramCollection )
      {
         // Ends in the same WriteRecording call as WriteData.
         return _SaveData( cursorValue, paramCollection );
      }
            
      bool IGridManager.ModifyData( int cursorValue, IParameterCollection parameters )
      {
         return _ModifyData( cursorValue, parameters );
      }
      
      bool IGridManager.ModifyStatus( int cursorValue, short status )
      {
         return _ModifyStatus( cursorValue, status );
      }

      bool IGridManager.WriteData( int cursorValue, IParameterCollection parameters )
      {
         return _WriteData( cursorValue, parameters );
      }
      
      bool IGridManager.ReadData( int cursorValue, IParameterCollection parameters )
      {
         return _ReadData( cursorValue, parameters );
      }
            
      bool IGridManager.Exclude( int cursorPosition, bool exclude )
      {
         // With no recording path the cell is still marked and published, but the result is false.
         return _Exclude( cursorPosition, exclude );
      }

      void IGridManager.ResetData()
      {
         // Clears every cell and publishes a fresh empty info for each.
         _ResetData();
      }
            
      void IGridManager.LoadData()
      {
         _LoadData();
      }

      void IGridManager.ReloadData()
      {
         _ReloadData();
      }

      void IGridManager.SaveSegmentInfos()
      {
         _SaveSegmentInfos();
      }

      void IGridManager.SetCursorParameter( int row, int column )
      {
         _SetCursorParameter( (short)row, (short)column );
      }

      void IGridManager.RecalculateSurfaceValues()
      {
         // Hands the whole grid collection to SIPostProcessing together with the model.
         SIPostProcessing.UpdateSoundPowerAll( model, segmentInfos );
      }
      
      void IGridManager.RecalculateSegmentValues()
      {
         // Publishes every cell in row-major order, including null entries for cells without info;
         // values are recalculated only where both IntensityCPBZ and PressureCPBZ are present.
         ISegmentInfo[] segmentInfoParams = new ISegmentInfo[ rows*columns ];
         int index = 0;
         for( int r=0 ; r<rows ; r++ )
         {
            for( int c=0 ; c<columns ; c++ )
            {
               ISegmentInfo segInfo = segmentInfos[r,c];
               if( segInfo != null && segInfo.IntensityCPBZ != null && segInfo.PressureCPBZ != null )
               {
                  segInfo.CalculateValues( model );
               }
               segmentInfoParams[index++] = segInfo;
            }
         }
         
         // As everywhere in this class, the array goes into UserObject first and Value is set to
         // true afterwards.
         parameterSegmentState.UserObject = segmentInfoParams;
         parameterSegmentState.Value = true;     
       }

      /// <summary>
      /// Set/Get surface height
      /// </summary>
      float IGridManager.SurfaceHeight
      {
         set
         {
            // While init is true, this setter and the other surface and image setters below ignore
            // writes, so values arriving during _UpdateSurfaceParameters leave segmentInfos as it
            // is.
            if( !init )
            {
               segmentInfos.SurfaceHeight = value;
            }
         }
         get
         {
            return segmentInfos.SurfaceHeight;
         }
      }
   
      /// <summary>
      /// Set/Get surface width
      /// </summary>
      float IGridManager.SurfaceWidth
      {
         set
         {
            if( !init )
            {
               segmentInfos.SurfaceWidth = value;
            }
         }
         get
         {
            return segmentInfos.SurfaceWidth;
         }
      }

      /// <summary>
      /// Set/Get segment height
      /// </summary>
      float IGridManager.SegmentHeight
      {
         set
         {
            if( !init )
            {
               segmentInfos.SegmentHeight = value;
            }
         }
         get
         {
            return segmentInfos.SegmentHeight;
         }
      }
   
      /// <summary>
      /// Set/Get segment width
      /// </summary>
      float IGridManager.SegmentWidth
      {
         set
         {
            if( !init )
            {
               segmentInfos.SegmentWidth = value;
            }
         }
         get
         {
            return segmentInfos.SegmentWidth;
         }
      }

      /// <summary>
      /// Set/Get surface name
      /// </summary>
      string IGridManager.SurfaceName
      {
         set
         {
            if( !init )
            {
               segmentInfos.SurfaceName = value;
            }
         }
         get
         {
            return segmentInfos.SurfaceName;
         }
      }
         
      /// <summary>
      /// Set/Get image annotation
      /// </summary>
      string IGridManager.ImageName
      {
         set
         {
            if( !init )
            {
               segmentInfos.ImageName = value;
            }
         }
         get
         {
            return segmentInfos.ImageName;
         }
      }            

      /// <summary>
      /// Set/Get image selection
      /// </summary>
      int[] IGridManager.ImageSelection
      {
         set
         {
            if( !init )
            {
               segmentInfos.ImageSelection = value;
            }
         }
         get
         {
            return segmentInfos.ImageSelection;
         }
      }

      #endregion

      #region Private members

      /// <summary>
      /// Makes sure the cell being left has an info entry, advances the step index with wrap-around
      /// and returns the new cell; with 12 cells, index 11 goes to 0.
      /// </summary>
      private IGridCoordinates _NextSegment( bool cursorUpdate )
      {
         // update segment info for first
         int row;
         int column;
         _GetRowAndColumnFromIndex( out row, out column, currentIndex );
         if( segmentInfos[ row, column ] == null )
         {
            segmentInfos[ row, column ] = new SegmentInfo( (short)row, (short)column );
         }
         
         // The pre-increment writes currentIndex before the comparison, and the result wraps to 0
         // once it reaches rows*columns.
         currentIndex = ++currentIndex >= rows*columns ? 0 : currentIndex;
         _GetRowAndColumnFromIndex( out row, out column, currentIndex );
        
         if( cursorUpdate )
         {
            // set parameter
            _SetCursorParameter( (short) row, (short) column );
         }
        
         return new GridCoordinates( row, column );
      }
      
      /// <summary>
      /// Mirror of _NextSegment, also filling in the cell being left; index 0 wraps to
      /// rows*columns-1.
      /// </summary>
      private IGridCoordinates _PreviousSegment( bool cursorUpdate )
      {
         // update segment info for first
         int row;
         int column;
         _GetRowAndColumnFromIndex( out row, out column, currentIndex );
         if( segmentInfos[ row, column ] == null )
         {
            segmentInfos[ row, column ] = new SegmentInfo( (short)row, (short)column );
         }

         currentIndex = --currentIndex < 0 ? rows*columns-1 : currentIndex;
         _GetRowAndColumnFromIndex( out row, out column, currentIndex );
         
         if( cursorUpdate )
         {
            // set parameter
            _SetCursorParameter( (short) row, (short) column );
         }

         return new GridCoordinates( row, column );
      }
      
      private IGridCoordinates _AboveSegment()
      {
         int row;
         int column;
         _GetRowAndColumnFromIndex( out row, out column, currentIndex );
         // Increments the row and wraps to 0 past the last row; with 3 rows, row 2 becomes 0. The
         // step index is then recomputed for that cell under the current pattern.
         row = ++row >= rows ? 0 : row;
         _GetIndexFromRowAndColumn( out currentIndex, row, column );
         
         return new GridCoordinates( row, column );
      }

      private IGridCoordinates _BelowSegment()
      {
         int row;
         int column;
         _GetRowAndColumnFromIndex( out row, out column, currentIndex );
         // Decrements the row, wrapping from 0 to rows-1.
         row = --row < 0 ? rows-1 : row;
         _GetIndexFromRowAndColumn( out currentIndex, row, column );
         
         return new GridCoordinates( row, column );
      }

      private IGridCoordinates _RightSegment()
      {
         int row;
         int column;
         _GetRowAndColumnFromIndex( out row, out column, currentIndex );
         // Increments the column, wrapping to 0 past the last column.
         column = ++column >= columns ? 0 : column;
         _GetIndexFromRowAndColumn( out currentIndex, row, column );
         
         return new GridCoordinates( row, column );
      }

      private IGridCoordinates _LeftSegment()
      {
         int row;
         int column;
         _GetRowAndColumnFromIndex( out row, out column, currentIndex );
         // Decrements the column, wrapping from 0 to columns-1.
         column = --column < 0 ? columns-1 : column;
         _GetIndexFromRowAndColumn( out currentIndex, row, column );
         
         return new GridCoordinates( row, column );
      }

      private void _ClearClipBoard()
      {
         // Clearing the reference and the state together leaves PasteData with no recording to
         // write.
         clipBoard = null;
         clipBoardState = ClipBoardState.ClipBoardEmpty;
      }

      private void _ResetData()
      {
         // The published array is built from new empty infos rather than from the nulled cells, so
         // every cell is shown as empty.
         ISegmentInfo[] segmentInfoParams = new ISegmentInfo[ rows*columns ];
         int index = 0;
         for( int r=0 ; r<rows ; r++ )
         {
            for( int c=0 ; c<columns ; c++ )
            {
               segmentInfoParams[index++] = new SegmentInfo( (short)r, (short)c );
               segmentInfos[r,c] = null;
            }
         }
         
         parameterSegmentState.UserObject = segmentInfoParams;
         parameterSegmentState.Value = true;     
      }

      private void _UpdateSurfaceParameters()
      {
         // init stays true for the whole method, so the guarded setters and _SaveSegmentInfos do
         // nothing until the cursor index has been restored.
         init = true;
         // update setup parameters
         model.SetupParameters[ "Columns" ].Value = segmentInfos.Columns;
         model.SetupParameters[ "Rows" ].Value = segmentInfos.Rows;
         model.SetupParameters[ "SurfaceWidth" ].Value = segmentInfos.SurfaceWidth;
         model.SetupParameters[ "SurfaceHeight" ].Value = segmentInfos.SurfaceHeight;
         model.SetupParameters[ "SurfaceName" ].Value = segmentInfos.SurfaceName;
         model.SetupParameters[ "SurfaceImageAnnotation" ].Value = segmentInfos.ImageName;
         model.SetupParameters[ "SurfaceImageSelection" ].Value = segmentInfos.ImageSelection;
      
         short row;
         short column;

         // Restores currentIndex from the stored cursor, so a loaded grid resumes at the same cell
         // under the current pattern.
         UnpackInteger( model.SetupParameters[ "GridCursor" ].ValueInt32, out row, out column );
         _GetIndexFromRowAndColumn( out currentIndex, row, column );
         init = false;
      }
      
      /// <summary>
      /// Both branches read the XML and adopt its size and surface values; only with a recording
      /// path are all recordings also read into segmentInfos before the grid is republished.
      /// </summary>
      private void _LoadData()
      {
         // reset data
         _ResetData();
         
         if( string.IsNullOrEmpty( recordingPath ) )
         {
            segmentInfos.ReadXML();
            // The size from the XML replaces the fields directly without _Initialize, so the
            // loaded collection is kept as it is.
            rows = segmentInfos.Rows;
            columns = segmentInfos.Columns;
         
            _UpdateSurfaceParameters();
        
            // reload data
            _ReloadData();
            return;
         }

         segmentInfos.ReadXML();
         rows = segmentInfos.Rows;
         columns = segmentInfos.Columns;
         
         // update surface parameters
         _UpdateSurfaceParameters();
        
         // read all data
         recording = new SIRecording( recordingPath, FileMode.Open );
         if( recording == null )
         {
            return;
         }
  
         // ReadAll receives the collection by ref, so it may replace segmentInfos itself.
         recording.ReadAll( ref segmentInfos, model );
         recording.Close();
           
         // reload grid
         _ReloadData();
      }

      private void _SaveSegmentInfos()
      {
         // Skipped while init is true.
         if( !init )
         {
            segmentInfos.WriteXML();
         }
      }
      
      /// <summary>
      /// Publishes every cell in row-major order; empty cells are shown with a fresh info that is
      /// not stored in the grid.
      /// </summary>
      private void _ReloadData()
      {
         ISegmentInfo[] segmentInfoParams = new ISegmentInfo[ rows*columns ];
         int index = 0;
         for( int r=0 ; r<rows ; r++ )
         {
            for( int c=0 ; c<columns ; c++ )
            {
               if( segmentInfos[r,c] == null )
               {
                  segmentInfoParams[index++] = new SegmentInfo( (short)r, (short)c );
               }
               else
               {
                  segmentInfoParams[index++] = segmentInfos[r,c];
               }
            }
         }
         
         parameterSegmentState.UserObject = segmentInfoParams;
         parameterSegmentState.Value = true;     
      }
      
      private int _NumberOfSegmentRecordings()
      {
         if( string.IsNullOrEmpty( recordingPath ))
         {
            return 0;
         }
      
         recording = new SIRecording( recordingPath, FileMode.Open );      
         if( recording == null )
         {
            return 0;
         }
         
         int num = recording.NumberOfSegments;
         recording.Close();
         return num;
      }
      
      /// <summary>
      /// Removes the recording at the packed cursor value from the file, clears that cell in the
      /// grid and publishes the info built from what DeleteSegment returned.
      /// </summary>
      private bool _DeleteData( int cursorValue )
      {
         if( string.IsNullOrEmpty( recordingPath ))
         {
            return false;
         }
      
         recording = new SIRecording( recordingPath, FileMode.Open );      
         if( recording == null )
         {
            return false;
         }
         
         ISegmentInfo segInfo = new SegmentInfo( recording.DeleteSegment( cursorValue ), true );
         recording.Close();
         
         // reset internal structure
         segmentInfos[ segInfo.Row, segInfo.Column ] = null;
         ISegmentInfo[] segmentInfoParams = new ISegmentInfo[ 1 ];
         segmentInfoParams[0] = segInfo;
         
         parameterSegmentState.UserObject = segmentInfoParams;
         parameterSegmentState.Value = true;
         
         return true;
      }
      
      /// <summary>
      /// Returns false when the file has no segment at that position; otherwise the recording
      /// becomes the clipboard and bit 1024 is set in its Status, which a cut does not do.
      /// </summary>
      private bool _CopyData( int cursorValue )
      {
         if( string.IsNullOrEmpty( recordingPath ))
         {
            return false;
         }
      
         recording = new SIRecording( recordingPath, FileMode.Open );      
         if( recording == null )
         {
            return false;
         }
         
         if( !recording.SegmentExist( cursorValue ))
         {
            recording.Close();
            return false;
         }
                 
         // lookup the segment recording
         clipBoard = recording.LookupRecording( cursorValue );
         clipBoard.Status |= 1024;
         recording.Close();        
         
         clipBoardState = ClipBoardState.ClipBoardCopy;

         return true;
      }
      
      /// <summary>
      /// Like _CopyData without the status bit; the source stays in the file until a paste to a
      /// different cell deletes it.
      /// </summary>
      private bool _CutData( int cursorValue )
      {
         if( string.IsNullOrEmpty( recordingPath ))
         {
            return false;
         }
      
         recording = new SIRecording( recordingPath, FileMode.Open );      
         if( recording == null )
         {
            return false;
         }
         
         if( !recording.SegmentExist( cursorValue ))
         {
            recording.Close();
            return false;
         }
                 
         // lookup the segment recording
         clipBoard = recording.LookupRecording( cursorValue );
         clipBoardState = ClipBoardState.ClipBoardCut;
         
         recording.Close();        
         return true;
      }
      
      /// <summary>
      /// Needs a filled clipboard and a recording path. Pasting onto the clipboard's own coordinate
      /// while that segment still exists only empties the clipboard. Otherwise the recording is
      /// moved to the target coordinate, written there and published, and after a cut the source is
      /// deleted.
      /// </summary>
      private bool _PasteData( int cursorValue )
      {
         if( clipBoard == null )
         {
            return false;
         }
           
         if( string.IsNullOrEmpty( recordingPath ))
         {
            return false;
         }

         recording = new SIRecording( recordingPath, FileMode.Open );      
         if( recording == null )
         {
            return false;
         }
         
         if( cursorValue == clipBoard.Coordinate && recording.SearchSegment( cursorValue ))
         {
            clipBoard = null;
            clipBoardState = ClipBoardState.ClipBoardEmpty;
            recording.Close();
            return true;
         }
         
         // The source position is saved before Coordinate is overwritten, because the cut branch
         // below needs it.
         int previousPos = clipBoard.Coordinate;
         clipBoard.Coordinate = cursorValue;      
         
         if( !recording.SearchSegment( cursorValue ))
         {
            // A segment is created first when the target has none, so WriteSegmentRecording has a
            // slot to write into.
            recording.CreateSegment( cursorValue );
         }
         recording.WriteSegmentRecording( clipBoard );
         
         recording.Close();
         
         // update internal segment infos
         ISegmentInfo segInfo = new SegmentInfo( clipBoard, model );
         segmentInfos[ segInfo.Row, segInfo.Column ] = segInfo;
         
         ISegmentInfo[] segmentInfoParams = new ISegmentInfo[ 1 ];
         segmentInfoParams[0] = segInfo;
         
         parameterSegmentState.UserObject = segmentInfoParams;
         parameterSegmentState.Value = true;
         
         // Only a cut removes the source, and only when target and source differ; _DeleteData
         // reopens the file, which is closed by this point.
         if( clipBoardState == ClipBoardState.ClipBoardCut && cursorValue != previousPos )
         {
            _DeleteData( previousPos );
         }
         
         clipBoard = null;
         clipBoardState = ClipBoardState.ClipBoardEmpty;
         return true;
      }
      
      /// <summary>
      /// Writes the parameters as the recording at the cursor position, then replaces that cell
      /// with info built from the written recording and publishes only that cell.
      /// </summary>
      private bool _SaveData( int cursorValue, IParameterCollection paramCollection )
      {
         if( string.IsNullOrEmpty( recordingPath ))
         {
            return false;
         }
      
         recording = new SIRecording( recordingPath, FileMode.Open );      
         if( recording == null )
         {
            return false;
         }

         ISegmentInfo segInfo = new SegmentInfo( recording.WriteRecording( cursorValue, paramCollection ), model );
         recording.Close();
         
         // update datastructure
         segmentInfos[ segInfo.Row, segInfo.Column ] = segInfo;
         
         // update label
         ISegmentInfo[] segmentInfoParams = new ISegmentInfo[ 1 ];
         segmentInfoParams[0] = segInfo;
         
         parameterSegmentState.UserObject = segmentInfoParams;
         parameterSegmentState.Value = true;

         return true;
      }
      
      /// <summary>
      /// Same flow as _SaveData, but through ModifyRecording.
      /// </summary>
      private bool _ModifyData( int cursorValue, IParameterCollection parameters )
      {
         if( string.IsNullOrEmpty( recordingPath ))
         {
            return false;
         }
      
         recording = new SIRecording( recordingPath, FileMode.Open );      
         if( recording == null )
         {
            return false;
         }
         
         ISegmentInfo segInfo = new SegmentInfo( recording.ModifyRecording( cursorValue, parameters ), model );
         recording.Close();
         
         // update datastructure
         segmentInfos[ segInfo.Row, segInfo.Column ] = segInfo;
         
         ISegmentInfo[] segmentInfoParams = new ISegmentInfo[ 1 ];
         segmentInfoParams[0] = segInfo;
         
         parameterSegmentState.UserObject = segmentInfoParams;
         parameterSegmentState.Value = true;
        
         return true;
      }
      
      /// <summary>
      /// Same flow, passing only a new status word to the recording.
      /// </summary>
      private bool _ModifyStatus( int cursorValue, short status )
      {
         if( string.IsNullOrEmpty( recordingPath ))
         {
            return false;
         }
      
         recording = new SIRecording( recordingPath, FileMode.Open );      
         if( recording == null )
         {
            return false;
         }
         
         ISegmentInfo segInfo = new SegmentInfo( recording.ModifyStatus( cursorValue, status ), model );
         recording.Close();
         
         // update datastructure
         segmentInfos[ segInfo.Row, segInfo.Column ] = segInfo;
         
         ISegmentInfo[] segmentInfoParams = new ISegmentInfo[ 1 ];
         segmentInfoParams[0] = segInfo;
         
         parameterSegmentState.UserObject = segmentInfoParams;
         parameterSegmentState.Value = true;
        
         return true;
      }
      
      private bool _WriteData( int cursorValue, IParameterCollection parameters )
      {
         if( string.IsNullOrEmpty( recordingPath ))
         {
            return false;
         }
      
         recording = new SIRecording( recordingPath, FileMode.Open );      
         if( recording == null )
         {
            return false;
         }
     
         ISegmentInfo segInfo = new SegmentInfo( recording.WriteRecording( cursorValue, parameters ), model ); 
         recording.Close();
         
         // update datastructure
         segmentInfos[ segInfo.Row, segInfo.Column ] = segInfo;
         
         ISegmentInfo[] segmentInfoParams = new ISegmentInfo[ 1 ];
         segmentInfoParams[0] = segInfo;
         
         parameterSegmentState.UserObject = segmentInfoParams;
         parameterSegmentState.Value = true;     
     
         return true;
      }
      
      /// <summary>
      /// Reads the recording at the cursor position into the parameter collection and returns what
      /// ReadRecording reports; the grid and the published state are not touched.
      /// </summary>
      private bool _ReadData( int cursorValue, IParameterCollection parameters )
      {
         if( string.IsNullOrEmpty( recordingPath ))
         {
            return false;
         }
      
         recording = new SIRecording( recordingPath, FileMode.Open );      
         if( recording == null )
         {
            return false;
         }
         
         bool temp = recording.ReadRecording( cursorValue, parameters ); 
         recording.Close();
         return temp;
      }

      private void _SetRecordingPath( string path )
      {
         // clear
         _ClearClipBoard();
         
         // set
         recordingPath = path;
         
         if( string.IsNullOrEmpty( recordingPath ))
         {
            // no file assigned - just deal with segment info file
            return;
         }

         // FileMode.Create makes an empty recording file, so the later FileMode.Open calls find
         // one.
         if( !File.Exists( recordingPath ))
         {
            // create new file
            recording = new SIRecording( recordingPath, FileMode.Create );
            recording.Close();
         }
      }
      
      /// <summary>
      /// Sets the state of the cell named by the cursor parameter; the throwaway recording only
      /// carries that coordinate into SegmentInfo, whose Row and Column then select the cell.
      /// </summary>
      private void _SetState( SegmentState state )
      {
         // create dummy segmentrecording
         ISegmentRecording segRec = new SegmentRecording();
         
         // set coordinate
         segRec.Coordinate = parameterCursor.ValueInt32;
         
         // create dummy segmentinfo
         ISegmentInfo segInfo = new SegmentInfo( segRec, model );
         
         // A cell without info gets the throwaway one stored, so the state can be set on it below.
         if( segmentInfos[ segInfo.Row, segInfo.Column ] == null )
         {
            segmentInfos[ segInfo.Row, segInfo.Column] = segInfo;
         }
         
         // update stat in internal data structure
         if( segmentInfos[segInfo.Row,segInfo.Column] != null )
         {
            segmentInfos[ segInfo.Row, segInfo.Column ].State = state;
            
            ISegmentInfo[] segmentInfoParams = new ISegmentInfo[ 1 ];
            segmentInfoParams[0] = segmentInfos[segInfo.Row,segInfo.Column];
            
            parameterSegmentState.UserObject = segmentInfoParams;
            parameterSegmentState.Value = true;            
         }
      }
      
      /// <summary>
      /// Replaces the cell with info built from the given recording; unlike the data operations it
      /// publishes nothing.
      /// </summary>
      private void _SetSegmentInfo( ISegmentRecording segmentRecording )
      {
         // create dummy segmentinfo
         ISegmentInfo segInfo = new SegmentInfo( segmentRecording, model );
         
         // update internal datastructure
         segmentInfos[ segInfo.Row, segInfo.Column ] = segInfo;
      }
      
      /// <summary>
      /// Reads the recording for the cell at currentIndex into the parameters; it returns true once
      /// the file is opened, whatever ReadRecording reports.
      /// </summary>
      private bool _LoadFromRecording( IParameterCollection parameters )
      {
         recording = new SIRecording( recordingPath, FileMode.Open );      
         
         if( recording != null )
         {
            // The step index goes through the pattern and is packed; with Horz_RL_BT and 4
            // columns, index 5 gives row 1, column 1 and the position 65537.
            int position = _GetCoordinateFromIndex( currentIndex );
            
            recording.ReadRecording( position, parameters );

            recording.Close();
            return true;
         }
         
         return false;
      }
      
      private ISegmentInfo _GetSegmentInfo( int cursorValue )
      {
         short upper;
         short lower;
         UnpackInteger( cursorValue, out upper, out lower );
         
         // A cell without info gives null, so callers must check the result.
         if( segmentInfos[upper,lower] == null )
         {
            return null;
         }
         
         return segmentInfos[upper,lower];
      }

      /// <summary>
      /// Marks or unmarks a cell as excluded, in the recording file when one is set and data exists
      /// for the cell, otherwise only in the grid; the changed cell is published in every case.
      /// </summary>
      private bool _Exclude( int cursorPosition, bool exclude )
      {
         ISegmentInfo segInfo;

         if( string.IsNullOrEmpty( recordingPath ))
         {
            // no recording file -> just use structure
            segInfo = null;
            short upper;
            short lower;
            UnpackInteger( cursorPosition, out upper, out lower );
            // Without a recording file the cell gets a fresh info that carries only the exclusion
            // flag and replaces any earlier info.
            segInfo = new SegmentInfo( upper, lower );
            segInfo.Excluded = exclude;
            
            segmentInfos[upper, lower] = segInfo;
            ISegmentInfo[] segmentInfoParams = new ISegmentInfo[ 1 ];
            segmentInfoParams[0] = segInfo;
            
            parameterSegmentState.UserObject = segmentInfoParams;
            parameterSegmentState.Value = true;
            return false;
         }
        
         recording = new SIRecording( recordingPath, FileMode.Open );      
         if( recording == null )
         {
            return false;
         }          
         
         // The recording is fetched through the ISIRecording interface; null means no data is
         // stored at that position.
         ISegmentRecording segRec = ((ISIRecording) recording).GetRecording( cursorPosition );
         if( segRec != null )
         {                
            // set status in segment
            short status = segRec.Status;
            if( exclude )
            {
               // Bit 128 of the status word marks exclusion; setting or clearing it leaves the
               // other bits as they were.
               status |= 128;
            }
            else
            {
               status &= ~128;
            }
            
            segRec = recording.ModifyStatus( cursorPosition, status );
            // The info is rebuilt from the recording that ModifyStatus returns, so the grid
            // matches the file after the change.
            segInfo = new SegmentInfo( segRec, model );    
            // set status in datastructure (duplicates segment information from file - necessary for speed)
            segmentInfos[segInfo.Row, segInfo.Column ] = segInfo;
            
            ISegmentInfo[] segmentInfoParams = new ISegmentInfo[ 1 ];
            segmentInfoParams[0] = segInfo;
            parameterSegmentState.UserObject = segmentInfoParams;
            parameterSegmentState.Value = true;
         }
         else
         {
            // exclude segment without recorded data
            short upper;
            short lower;
            UnpackInteger( cursorPosition, out upper, out lower );
            // Without recorded data the cell gets a fresh info that keeps only the exclusion flag,
            // replacing any earlier info.
            segInfo = new SegmentInfo( upper, lower );
            segInfo.Excluded = exclude;
            segmentInfos[upper, lower] = segInfo;
            ISegmentInfo[] segmentInfoParams = new ISegmentInfo[ 1 ];
            segmentInfoParams[0] = segInfo;
            
            parameterSegmentState.UserObject = segmentInfoParams;
            parameterSegmentState.Value = true;
         }

         recording.Close();
            
         return true;
      }
      
      #endregion
      #region Local helpers
      
      /// <summary>
      /// Maps a step index to a cell under the current pattern. Horz patterns fill a whole row
      /// before the next, Vert patterns a whole column, and Snake patterns reverse direction on
      /// alternate lines; _GetIndexFromRowAndColumn undoes each case. An unknown pattern maps every
      /// index to row 0, column 0. The examples below use 3 rows and 4 columns.
      /// </summary>
      private void _GetRowAndColumnFromIndex( out int row, out int column, int index )
      {
         switch( segmentOrder )
         {
            case SegmentOrder.Horz_LR_Snake_BT:
            {
               // Index 2 lies in row 0, column 2, and row 0 is even, so it is mirrored to column
               // 1; index 5 lies in row 1, which is odd and keeps column 1.
               row = index / columns;
               column = index % columns;
               if( row % 2 == 0 )
               {
                  column = columns - column - 1;
               }
               return;
            }
            case SegmentOrder.Horz_LR_Snake_TB:
            {
               // Rows count down from the last: index 0 gives row 2, and since 3-2 is odd, column
               // 0 is mirrored to column 3.
               row = rows - index / columns - 1;
               column = index % columns;
               if( (rows - row) % 2 == 1 )
               {
                  column = columns - column - 1;
               }
               return;
            }
            case SegmentOrder.Horz_RL_Snake_BT:
            {
               // The mirrored rows are swapped compared to Horz_LR_Snake_BT: odd rows run
               // backwards, so index 5 gives row 1, column 2.
               row = index / columns;
               column = index % columns;
               if( row % 2 == 1 )
               {
                  column = columns-column-1;
               }
               return;
            }
            case SegmentOrder.Horz_RL_Snake_TB:
            {
               // Index 0 gives row 2, column 0; index 4 gives row 1, and since 3-1 is even, column
               // 0 is mirrored to column 3.
               row = rows - index / columns - 1;
               column = index % columns;
               if( (rows - row) % 2 == 0 )
               {
                  column = columns - column - 1;
               }
               return;
            }
            case SegmentOrder.Vert_RL_Snake_BT:
            {
               // Columns count down from the last: index 3 gives column 2, and since 4-2 is even,
               // row 0 is mirrored to row 2.
               column = columns - index / rows - 1;
               row = index % rows;
               if( (columns - column) % 2 == 0 )
               {
                  row = rows - row - 1;
               }
               return;
            }
            case SegmentOrder.Vert_LR_Snake_BT:
            {
               // Index 4 gives column 1, row 1; odd columns run in reverse, so index 3 gives
               // column 1, row 2.
               column = index / rows;
               row = index % rows;
               if( column % 2 == 1 )
               {
                  row = rows-row-1;
               }
               return;
            }
            case SegmentOrder.Vert_RL_Snake_TB:
            {
               // Index 0 gives column 3, and since 4-3 is odd, row 0 is mirrored to row 2.
               column = columns - index / rows - 1;
               row = index % rows;
               if( (columns - column) % 2 == 1 )
               {
                  row = rows - row - 1;
               }
               return;
            }
            case SegmentOrder.Vert_LR_Snake_TB:
            {
               // Index 0 gives column 0, which is even, so row 0 is mirrored to row 2; index 3
               // gives column 1, row 0.
               column = index / rows;
               row = index % rows;
               if( column % 2 == 0 )
               {
                  row = rows - row - 1;
               }
               return;
            }
            case SegmentOrder.Horz_LR_BT:
            {
               // Index 0 gives row 0, column 3; index 5 gives row 1, column 2.
               row = index / columns;
               column = columns - index % columns - 1;
               return;
            }
            case SegmentOrder.Horz_LR_TB:
            {
               // Index 0 gives row 2, column 3.
               row = rows - index / columns - 1;
               column = columns - index % columns - 1;
               return;
            }
            case SegmentOrder.Horz_RL_BT:
            {
               // Plain row-major order: index 5 gives row 1, column 1.
               row = index / columns;
               column = index % columns;
               return;
            }
            case SegmentOrder.Horz_RL_TB:
            {
               // Index 0 gives row 2, column 0.
               row = rows - index / columns - 1;
               column = index % columns;
               return;
            }
            case SegmentOrder.Vert_RL_BT:
            {
               // Index 4 gives row 1, column 2.
               row = index % rows;
               column = columns - index / rows - 1;
               return;
            }
            case SegmentOrder.Vert_LR_BT:
            {
               // Plain column-major order: index 4 gives row 1, column 1.
               row = index % rows;
               column = index / rows;
               return;
            }
            case SegmentOrder.Vert_RL_TB:
            {
               // Index 0 gives row 2, column 3.
               row = rows - index % rows - 1;
               column = columns - index / rows - 1;
               return;
            }
            case SegmentOrder.Vert_LR_TB:
            {
               // Index 0 gives row 2, column 0.
               row = rows - index % rows - 1;
               column = index / rows;
               return;
            }
            default:
            {
               row = 0;
               column = 0;
               return;
            }
         }
      }
      
      private int _GetCoordinateFromIndex( int index )
      {
         int row;
         int column;
         _GetRowAndColumnFromIndex( out row, out column, index );
         // Combines the pattern lookup with packing, producing the position format the recording
         // file uses.
         return PackInteger( (short) row, (short) column );
      }
      
      /// <summary>
      /// Inverse of _GetRowAndColumnFromIndex for the same pattern; the Snake cases choose their
      /// branch by the same parity test, so a cell mapped there and back gets its index again.
      /// Unknown patterns give 0. The examples use 3 rows and 4 columns.
      /// </summary>
      private void _GetIndexFromRowAndColumn( out int index, int row, int column )
      {
         switch( segmentOrder )
         {
            case SegmentOrder.Horz_LR_Snake_BT:
            {            
               if( row % 2 == 0 )
               {
                  // Row 0, column 1 gives (0+1)*4-1-1 = 2, the index that maps to that cell.
                  index = (row+1)*columns - column - 1;
                  return;
               }
               else
               {
                  index = row * columns + column;
                  return;
               }
            }
            case SegmentOrder.Horz_LR_Snake_TB:
            {
               if( (rows - row) % 2 == 0 )
               {
                   index = (rows - row - 1)*columns + column;
                   return;
               }
               else
               {
                  // Row 2, column 3 gives (3-2)*4-3-1 = 0.
                  index = (rows - row)*columns - column - 1;
                  return;
               }
            }
            case SegmentOrder.Horz_RL_Snake_BT:
            {
               if( row % 2 == 0 )
               {
                  index = row*columns + column;
                  return;
               }
               else
               {
                  index = (row+1)*columns - column - 1;
                  return;
               }
            }
            case SegmentOrder.Horz_RL_Snake_TB:
            {
               if( (rows - row) % 2 == 0 )
               {
                  index = (rows - row) * columns - column - 1;
                  return;
               }
               else
               {
                  index = (rows - row - 1) * columns + column;
                  return;
               }
            }
            case SegmentOrder.Vert_RL_Snake_BT:
            {
               if( (columns - column) % 2 == 0 )
               {
                  // Row 2, column 2 gives (4-2)*3-2-1 = 3.
                  index = (columns-column)*rows - row - 1;
                  return;
               }
               else
               {
                  index = (columns-column-1)*rows + row;
                  return;
               }
            }
            case SegmentOrder.Vert_LR_Snake_BT:
            {
               if( column % 2 == 0 )
               {
                  index = column*rows + row;
                  return;
               }
               else
               {
                  index = (column+1)*rows - row - 1;
                  return;
               }
            }
            case SegmentOrder.Vert_RL_Snake_TB:
            {
               if( (columns - column) % 2 == 0 )
               {
                  index = (columns-column-1)*rows + row;
                  return;
               }
               else
               {
                  index = (columns-column)*rows - row - 1;
                  return;
               }
            }
            case SegmentOrder.Vert_LR_Snake_TB:
            {
               if( column % 2 == 0 )
               {
                  index = (column+1)*rows - row - 1;
                  return;
               }
               else
               {
                  index = column*rows + row;
                  return;
               }
            }
            case SegmentOrder.Horz_LR_BT:
            {
               // Row 1, column 2 gives 2*4-2-1 = 5.
               index = (row+1)*columns - column - 1;
               return;
            }
            case SegmentOrder.Horz_LR_TB:
            {
               index = (rows - row)*columns - column - 1;
               return;
            }
            case SegmentOrder.Horz_RL_BT:
            {
               index = row*columns + column;
               return;
            }
            case SegmentOrder.Horz_RL_TB:
            {
               index = (rows - row - 1)*columns + column;
               return;
            }
            case SegmentOrder.Vert_RL_BT:
            {
               // Row 1, column 2 gives 3*(4-2-1)+1 = 4.
               index = rows*(columns-column-1) + row;
               return;
            }
            case SegmentOrder.Vert_LR_BT:
            {
               index = rows*column + row;
               return;
            }
            case SegmentOrder.Vert_RL_TB:
            {
               index = rows*(columns-column) - row - 1;
               return;
            }
            case SegmentOrder.Vert_LR_TB:
            {
               index = rows*(column+1) - row - 1;
               return;
            }
            default:
            {
               index = 0;
               return;
            }
         }
      }

      /// <summary>
      /// Moves the segment state shown at the cursor from the old cell to the new one and sets the
      /// old cell to SegmentEmpty. It publishes both cells (old first) and then stores the packed
      /// cursor value. It does nothing when the cursor parameter was never bound, which is the case
      /// after the default constructor.
      /// </summary>
      private void _SetCursorParameter( short row, short column )
      {
         if( parameterCursor == null )
         {
            return;
         }
            
         // get old segment row & column
         short oldRow;
         short oldColumn;
         UnpackInteger( parameterCursor.ValueInt32, out oldRow, out oldColumn );

         // get new segment info (create if not exist)
         ISegmentInfo newSegInfo = new SegmentInfo( row, column );
         if( segmentInfos[oldRow, oldColumn] != null )
         {
            newSegInfo.State = segmentInfos[oldRow, oldColumn].State;
            
            // update state of old segment to empty
            segmentInfos[oldRow, oldColumn].State = SegmentState.SegmentEmpty;
         }
         
         if( segmentInfos[row, column] == null )
         {
            // insert new segment info
            segmentInfos[row, column] = newSegInfo;
         }
         
         // copy all previous values again even if it duplicates (necessary if limit is used)...
         segmentInfos[row, column].State = newSegInfo.State;
         // newSegInfo is switched to the stored entry, so the object published below is the one
         // kept in the grid.
         newSegInfo = segmentInfos[row, column];
            
         // update grid state
         ISegmentInfo[] segmentInfoParams = new ISegmentInfo[ 1 ];
         // The old cell goes out first; when old and new are the same cell, its state is cleared
         // and then restored above, and it is published twice.
         if( segmentInfos[oldRow, oldColumn] != null )
         {
            segmentInfoParams[0] = segmentInfos[oldRow, oldColumn];
            parameterSegmentState.UserObject = segmentInfoParams;
            parameterSegmentState.Value = true;
         }
            
         segmentInfoParams[0] = newSegInfo;
         parameterSegmentState.UserObject = segmentInfoParams;
         parameterSegmentState.Value = true;

         // update cursor
         parameterCursor.ValueInt32 = PackInteger( row, column );
      }

      private void _Initialize()
      {
         // The first call creates an empty collection of the given size; later calls build a new
         // collection of the new size from the previous one.
         if( segmentInfos == null )
         {
            segmentInfos = new SegmentInfos( rows, columns );
            return;
         }
         
         segmentInfos = new SegmentInfos( rows, columns, segmentInfos );
      }

      protected int PackInteger( short upper, short lower )
      {
         // Row 2, column 3 gives 2*65536+3 = 131075.
         return (upper << 16) + lower;
      }
    
      protected void UnpackInteger( int anInt32, out short upper, out short lower )
      {
          upper = (short) (anInt32 >> 16);
          // The low half is moved to the top and shifted back arithmetically, which sign-extends
          // it into the short; 131075 gives row 2, column 3.
          lower = (short) ((anInt32 << 16) >> 16);
      }

      #endregion
      
      #region Private attributes

      /// <summary>
      /// Both sizes start at 1, so a grid built without an explicit size has a single cell.
      /// </summary>
      private int rows = 1;
      private int columns = 1;
      private string recordingPath;
      /// <summary>
      /// Each file operation assigns a newly opened file here and closes it when done.
      /// </summary>
      private SIRecording recording;
      /// <summary>
      /// Held across calls from CopyData or CutData until PasteData, ClearClipBoard or a new
      /// recording path clears it.
      /// </summary>
      private ISegmentRecording clipBoard;
      private ClipBoardState clipBoardState;
      private SegmentInfos segmentInfos;
      private IParameter parameterCursor;
      private IParameter parameterSegmentState;
      private SegmentOrder segmentOrder;
      /// <summary>
      /// Step position along segmentOrder, from 0 to rows*columns-1.
      /// </summary>
      private int currentIndex;
      private IModel model;
      /// <summary>
      /// True only while _UpdateSurfaceParameters runs; the guarded setters and _SaveSegmentInfos
      /// check it.
      /// </summary>
      private bool init;

      #endregion
   }
}
