/*
 * Converts between a linear segment index and a grid row and column under sixteen traversal
 * patterns, and keeps a current index that the navigation methods move. Each move turns the index
 * into coordinates with _GetRowAndColumnFromIndex, adjusts them, and turns them back with
 * _GetIndexFromRowAndColumn, which also writes the packed position (row << 16) + column into the
 * optional cursor parameter. Any pattern outside the sixteen handled ones maps every index to cell
 * (0,0) and every cell to index 0. Setting Rows or Columns resets the current index to zero.
 * Setting StepPattern does not, so the same index then names a different cell.
 */
using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public class Grid : IGrid
	{
		#region data members
	
		/// <summary>
		/// The defaults give a one-by-one grid, so index 0 is the only valid segment until Rows and
		/// Columns are set.
		/// </summary>
		private int						rows						= 1;
		private int						columns						= 1;
		/// <summary>
		/// Only the IParameter constructor sets this field. While it is null, every cursor update
		/// is skipped.
		/// </summary>
		private IParameter				cursorParameter				= null;

		/// <summary>
		/// No constructor assigns this field, so it holds default(SegmentOrder) until StepPattern
		/// is set.
		/// </summary>
		private SegmentOrder			stepPattern;
		/// <summary>
		/// This is the position in traversal order, from 0 to rows*columns - 1. Every navigation
		/// member reads it, and the moving members write it.
		/// </summary>
		private int						currentIndex;
		#endregion

		#region methods

		/// <summary>
		/// For row-wise patterns, the quotient by columns gives the row and the remainder gives the
		/// column. Column-wise patterns divide by rows instead. Snake patterns then mirror every
		/// other line. For example, with OddRowsLeftToRight and 4 columns, index 2 gives row 0,
		/// column 2; row 0 is even, so the column mirrors to 4-2-1=1. Index 5 gives row 1, column
		/// 1, which stays unchanged.
		/// </summary>
		private void _GetRowAndColumnFromIndex(ref int row, ref int column, int index)
		{
			// Convert index to row and column
			switch(this.stepPattern)
			{
				case SegmentOrder.OddRowsLeftToRight:
					row    = index / columns;
					column = index % columns;

					if (row % 2 == 0) {column = columns - column - 1;}
					break;

				case SegmentOrder.OddRowsRightToLeft:
					// Bottom-to-top variants count rows up from the last row. The parity test uses
					// rows - row, which is 1 for the bottom row, so here the bottom row is the
					// first one mirrored.
					row    = rows - index / columns - 1;
					column = index % columns;

					if ((rows - row) % 2 == 1) {column = columns - column - 1;}
					break;

				case SegmentOrder.EvenRowsLeftToRight:
					row    = index / columns;
					column = index % columns;

					if (row % 2 == 1) {column = columns - column - 1;}
					break;

				case SegmentOrder.EvenRowsRightToLeft:
					row    = rows - index / columns - 1;
					column = index % columns;

					if ((rows - row) % 2 == 0) {column = columns - column - 1;}
					break;

				case SegmentOrder.OddColumnsTopToBottom:
					// In this column-wise snake, the quotient by rows counts columns from the
					// right and the remainder gives the row. The row is mirrored wherever columns
					// - column is even.
					column = columns - index / rows - 1;
					row    = index % rows;

					if ((columns - column) % 2 == 0) {row = rows - row - 1;}
					break;

				case SegmentOrder.OddColumnsBottomToTop:
					column = index / rows;
					row    = index % rows;

					if (column % 2 == 1) {row = rows - row - 1;}
					break;

				case SegmentOrder.EvenColumnsTopToBottom:
					column = columns - index / rows - 1;
					row    = index % rows;

					if ((columns - column) % 2 == 1) {row = rows - row - 1;}
					break;

				case SegmentOrder.EvenColumnsBottomToTop:
					column = index / rows;
					row    = index % rows;

					if(column % 2 == 0) {row = rows - row - 1;}
					break;

				case SegmentOrder.RightToLeft:
					row    = index / columns;
					column = (columns - index % columns) - 1;
					break;

				case SegmentOrder.RightToLeftBottomToTop:
					row    = rows - index / columns - 1;
					column = (columns - index % columns) - 1;
					break;

				case SegmentOrder.LeftToRight:
					row    = index / columns;
					column = index % columns;
					break;

				case SegmentOrder.LeftToRightBottomToTop:
					row    = rows - index / columns - 1;
					column = index % columns;
					break;

				case SegmentOrder.TopToBottomRightToLeft:
					row    = index % rows;
					column = (columns - index / rows) - 1;
					break;

				case SegmentOrder.TopToBottomLeftToRight:
					row    = index % rows;
					column = index / rows;
					break;

				case SegmentOrder.BottomToTopRightToLeft:
					row    = (rows - index % rows) - 1;
					column = (columns - index / rows) - 1;
					break;

				case SegmentOrder.BottomToTopLeftToRight:
					row    = (rows - index % rows) - 1;
					column = index / rows;
					break;
				
				default:
					row    = 0;
					column = 0;
					break;
			}
		}

		/// <summary>
		/// For each handled pattern this undoes _GetRowAndColumnFromIndex. Snake cases choose the
		/// mirrored or direct formula with the same parity test. For example, with
		/// OddRowsLeftToRight and 4 columns, row 0, column 1 gives (0+1)*4-1-1 = 2. As a side
		/// effect it always publishes the given row and column to the cursor parameter, so every
		/// caller that repositions through it also updates the cursor.
		/// </summary>
		private void _GetIndexFromRowAndColumn(ref int index, int row, int column)
		{
			switch(this.stepPattern)
			{
				case SegmentOrder.OddRowsLeftToRight:
					index = (row % 2 == 0) ? (row + 1) * columns - column - 1 : row * columns + column;
					break;

				case SegmentOrder.OddRowsRightToLeft:
					index = ((rows - row) % 2 == 0) ? (rows - row - 1) * columns + column : (rows - row) * columns - column - 1;
					break;

				case SegmentOrder.EvenRowsLeftToRight:
					index = (row % 2 == 0) ? row * columns + column : (row + 1) * columns - column - 1;
					break;

				case SegmentOrder.EvenRowsRightToLeft:
					index = ((rows - row) % 2 == 0) ? (rows - row) * columns - column - 1 : (rows - row - 1) * columns + column;
					break;

				case SegmentOrder.OddColumnsTopToBottom:
					index = ((columns - column) % 2 == 0) ? (columns - column) * rows - row - 1 : (columns - column - 1) * rows + row;
					break;

				case SegmentOrder.OddColumnsBottomToTop:
					index = (column % 2 == 0) ? column * rows + row : (column + 1) * rows - row - 1;
					break;

				case SegmentOrder.EvenColumnsTopToBottom:
					index = ((columns - column) % 2 == 0) ? (columns - column - 1) * rows + row : (columns -column) * rows - row - 1;
					break;

				case SegmentOrder.EvenColumnsBottomToTop:
					index = (column % 2 == 0) ? (column + 1) * rows - row - 1 : column * rows + row;
					break;

				case SegmentOrder.RightToLeft:
					index = (row + 1) * columns - column - 1;
					break;

				case SegmentOrder.RightToLeftBottomToTop:
					index = (rows - row) * columns - column - 1;
					break;

				case SegmentOrder.LeftToRight:
					index = row * columns + column;
					break;

				case SegmentOrder.LeftToRightBottomToTop:
					index = (rows - row - 1) * columns + column;
					break;

				case SegmentOrder.TopToBottomRightToLeft:
					index = rows * (columns - column - 1) + row;
					break;

				case SegmentOrder.TopToBottomLeftToRight:
					index = rows * column + row;
					break;

				case SegmentOrder.BottomToTopRightToLeft:
					index = rows * (columns - column) - row - 1;
					break;

				case SegmentOrder.BottomToTopLeftToRight:
					index = rows * (column + 1) - row - 1;
					break;
					
				default:
					index = 0;
					break;
			}

			// Set cursor parameter
			_SetCursorParameter(row, column);
		}

		/// <summary>
		/// Row goes into the upper 16 bits and column into the lower bits; for example, row 2,
		/// column 3 packs to 131075. PreviousSegment(bool) and ConvertSegmentIndex use the same
		/// layout.
		/// </summary>
		private void _SetCursorParameter(int row, int column)
		{
			if(this.cursorParameter != null)
			{
				this.cursorParameter.ValueInt32 = (row << 16) + column;
			}
		}

		/// <summary>
		/// This puts traversal back on the first segment, so an index from the old dimensions is
		/// not reused after a resize.
		/// </summary>
		private void _Initialize()
		{
			currentIndex = 0;
		}
		
		#endregion

		#region constructors

		public Grid()
		{
		}

		/// <summary>
		/// The grid keeps its one-by-one default size, so Rows and Columns must be set through
		/// IGrid before more than one segment exists.
		/// </summary>
		public Grid(IParameter cursor)
		{
			this.cursorParameter = cursor;
		}

		/// <summary>
		/// Only the dimensions are set. The cursor parameter stays null, so a grid built this way
		/// never publishes a cursor.
		/// </summary>
		public Grid(short rows, short columns)
		{
			this.rows    = rows;
			this.columns = columns;
		}

		#endregion

		#region IGrid implementation

		/// <summary>
		/// Assigning a new row count also resets the current index to 0 through _Initialize.
		/// </summary>
		int IGrid.Rows
		{ 
			set 
			{
				this.rows = value;
				this._Initialize();
			} 
			get {return (int) this.rows;}
		}

		int IGrid.Columns
		{ 
			set
			{
				this.columns = value; 
				this._Initialize();
			} 
			get {return (int) this.columns;}
		}

		int IGrid.NumberOfSegments
		{
			get {return (int) (this.rows * this.columns);} 
		}

		/// <summary>
		/// Changing the pattern leaves currentIndex as it is, so the current segment moves to
		/// whatever cell that index names under the new order.
		/// </summary>
		SegmentOrder IGrid.StepPattern	
		{
			set { this.stepPattern = value;}
			get {return this.stepPattern;}
		}

		IGridCoordinates IGrid.CurrentSegment
		{
			// The given coordinates are converted under the current pattern and used as they are.
			// The result goes into currentIndex, and the cursor is published.
			set 
			{
				int row    = (int) value.Row;
				int column = (int) value.Column;
				this._GetIndexFromRowAndColumn(ref currentIndex, row, column);
			}
			get 
			{
				// These -1 values are always overwritten, because every switch branch, the default
				// included, assigns both row and column.
				int row    = -1;
				int column = -1;
				this._GetRowAndColumnFromIndex(ref row, ref column, currentIndex);

				return new GridCoordinates(row, column);
			}
		}

		IGridCoordinates IGrid.FirstSegment
		{
			get 
			{
				int row    = -1;
				int column = -1;
				this._GetRowAndColumnFromIndex(ref row, ref column, 0);

				return new GridCoordinates(row, column);
			}
		}

		IGridCoordinates IGrid.LastSegment
		{
			get 
			{
				int row    = -1;
				int column = -1;
				// The last index is rows*columns - 1; for example, it is 5 in a 2-by-3 grid.
				this._GetRowAndColumnFromIndex(ref row, ref column, this.rows * this.columns - 1);

				return new GridCoordinates(row, column);
			}
		}

		/// <summary>
		/// This is the bounded step. At the last segment the increment is undone, the method
		/// returns false, and the passed coordinates are left untouched. Otherwise the coordinates
		/// object is filled in place and the cursor is published.
		/// </summary>
		bool IGrid.NextSegment(ref IGridCoordinates gridCoordinates)
		{
			this.currentIndex++;

			if(this.currentIndex >= this.rows * this.columns)
			{
				this.currentIndex--;
				return false;
			}

			int row    = -1;
			int column = -1;
			this._GetRowAndColumnFromIndex(ref row, ref column, currentIndex);

			this._SetCursorParameter(row, column);

			gridCoordinates.Row    = row;
			gridCoordinates.Column = column;

			return true;
		}

		/// <summary>
		/// Stepping below index 0 is undone and reported as false, mirroring the bounded
		/// NextSegment.
		/// </summary>
		bool IGrid.PreviousSegment(ref IGridCoordinates gridCoordinates)
		{
			this.currentIndex--;

			if(this.currentIndex < 0)
			{
				this.currentIndex++;
				return false;
			}

			int row    = -1;
			int column = -1;
			this._GetRowAndColumnFromIndex(ref row, ref column, currentIndex);

			this._SetCursorParameter(row, column);

			gridCoordinates.Row    = row;
			gridCoordinates.Column = column;

			return true;
		}

		/// <summary>
		/// This moves to row + 1 in the same column and refuses at the last row. The new index is
		/// recomputed from the coordinates object just filled, which also publishes the cursor. One
		/// row may be far away in index terms, depending on the pattern. A false return changes
		/// neither the index nor the coordinates.
		/// </summary>
		bool IGrid.AboveSegment(ref IGridCoordinates gridCoordinates)
		{
			int row    = -1;
			int column = -1;

			this._GetRowAndColumnFromIndex(ref row, ref column, currentIndex);

			if(++row >= this.rows)
			{
				return false;
			}

			gridCoordinates.Row    = row;
			gridCoordinates.Column = column;
				
			this._GetIndexFromRowAndColumn(ref currentIndex, gridCoordinates.Row, gridCoordinates.Column);

			return true;
		}

		/// <summary>
		/// This follows the same scheme as AboveSegment but uses row - 1, stopping at row 0.
		/// </summary>
		bool IGrid.BelowSegment(ref IGridCoordinates gridCoordinates)
		{
			int row    = -1;
			int column = -1;

			this._GetRowAndColumnFromIndex(ref row, ref column, currentIndex);

			if(--row < 0)
			{
				return false;
			}

			gridCoordinates.Row    = row;
			gridCoordinates.Column = column;
				
			this._GetIndexFromRowAndColumn(ref currentIndex, gridCoordinates.Row, gridCoordinates.Column);

			return true;
		}

		/// <summary>
		/// This follows the same scheme with column + 1, stopping at the last column.
		/// </summary>
		bool IGrid.RightSegment(ref IGridCoordinates gridCoordinates)
		{
			int row    = -1;
			int column = -1;

			this._GetRowAndColumnFromIndex(ref row, ref column, currentIndex);

			if(++column >= this.columns)
			{
				return false;
			}

			gridCoordinates.Row    = row;
			gridCoordinates.Column = column;
				
			this._GetIndexFromRowAndColumn(ref currentIndex, gridCoordinates.Row, gridCoordinates.Column);

			return true;
		}

		/// <summary>
		/// This follows the same scheme with column - 1, stopping at column 0.
		/// </summary>
		bool IGrid.LeftSegment(ref IGridCoordinates gridCoordinates)
		{
			int row    = -1;
			int column = -1;

			this._GetRowAndColumnFromIndex(ref row, ref column, currentIndex);

			if(--column < 0)
			{
				return false;
			}

			gridCoordinates.Row    = row;
			gridCoordinates.Column = column;
				
			this._GetIndexFromRowAndColumn(ref currentIndex, gridCoordinates.Row, gridCoordinates.Column);

			return true;
		}

		/// <summary>
		/// This is the wrapping step, so it never fails: past the last segment the index returns to
		/// 0. For example, in a 2-by-3 grid index 5 steps to 0.
		/// </summary>
		IGridCoordinates IGrid.NextSegment()
		{
			this.currentIndex++;

			if(this.currentIndex >= this.rows * this.columns)
			{
				this.currentIndex = 0;
			}

			int row    = -1;
			int column = -1;
			this._GetRowAndColumnFromIndex(ref row, ref column, currentIndex);

			this._SetCursorParameter(row, column);

			return new GridCoordinates(row, column);
		}

		/// <summary>
		/// From index 0 this wraps to the last segment, rows*columns - 1.
		/// </summary>
		IGridCoordinates IGrid.PreviousSegment()
		{
			this.currentIndex--;

			if(this.currentIndex < 0)
			{
				this.currentIndex = this.rows * this.columns - 1;
			}

			int row    = -1;
			int column = -1;
			this._GetRowAndColumnFromIndex(ref row, ref column, currentIndex);

			this._SetCursorParameter(row, column);

			return new GridCoordinates(row, column);
		}

		/// <summary>
		/// This wrapping form of AboveSegment returns to row 0 in the same column after the last
		/// row. currentIndex and the cursor follow through _GetIndexFromRowAndColumn.
		/// </summary>
		IGridCoordinates IGrid.AboveSegment()
		{
			int row    = -1;
			int column = -1;

			this._GetRowAndColumnFromIndex(ref row, ref column, currentIndex);

			if(++row >= this.rows)
			{
				row = 0;
			}

			this._GetIndexFromRowAndColumn(ref currentIndex, row, column);
			
			return new GridCoordinates(row, column);
		}

		/// <summary>
		/// From row 0 this wraps to the last row in the same column.
		/// </summary>
		IGridCoordinates IGrid.BelowSegment()
		{
			int row    = -1;
			int column = -1;

			this._GetRowAndColumnFromIndex(ref row, ref column, currentIndex);

			if(--row < 0)
			{
				row = this.rows - 1;
			}

			this._GetIndexFromRowAndColumn(ref currentIndex, row, column);

			return new GridCoordinates(row, column);
		}

		/// <summary>
		/// Past the last column this wraps to column 0 in the same row.
		/// </summary>
		IGridCoordinates IGrid.RightSegment()
		{
			int row    = -1;
			int column = -1;

			this._GetRowAndColumnFromIndex(ref row, ref column, currentIndex);

			if(++column >= this.columns)
			{
				column = 0;
			}

			this._GetIndexFromRowAndColumn(ref currentIndex, row, column);

			return new GridCoordinates(row, column);
		}

		/// <summary>
		/// From column 0 this wraps to the last column in the same row.
		/// </summary>
		IGridCoordinates IGrid.LeftSegment()
		{
			int row    = -1;
			int column = -1;

			this._GetRowAndColumnFromIndex(ref row, ref column, currentIndex);

			if(--column < 0)
			{
				column = this.columns - 1;
			}

			this._GetIndexFromRowAndColumn(ref currentIndex, row, column);

			return new GridCoordinates(row, column);
		}

		//! Other varientions
		
		int IGrid.PreviousSegment(bool dummy)
		{
			// This peeks at the previous segment with wrap-around and returns it packed as (row <<
			// 16) + column. It changes neither currentIndex nor the cursor, and the bool argument
			// is never read.
			int index = this.currentIndex - 1;

			if(index < 0)
			{
				index = this.rows * this.columns - 1;
			}

			int row    = -1;
			int column = -1;
			this._GetRowAndColumnFromIndex(ref row, ref column, index);

			return (row << 16) + column;
		}

		/// <summary>
		/// This unpacks a value in the cursor layout. The arithmetic right shift gives the row, and
		/// shifting left then right keeps the low 16 bits as a signed column; for example, 131075
		/// gives row 2, column 3. That cell becomes the current index and is published to the
		/// cursor again.
		/// </summary>
		void IGrid.ConvertSegmentIndex(int cursorValue)
		{
			int row    = cursorValue >> 16;
			int column = (cursorValue << 16) >> 16;

			this._GetIndexFromRowAndColumn(ref currentIndex, row, column);
		}

		#endregion
	}
}
