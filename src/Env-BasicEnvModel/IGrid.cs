/*
 * Defines a rectangular grid whose current segment moves in a selectable order. In Grid,
 * navigation comes in three forms: bool methods that fill a coordinates argument and stop at the
 * edges, methods with no arguments that wrap around and return new coordinates, and int-based
 * members that use a packed row/column value.
 */
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public interface IGrid
	{
		#region data members

		int Rows
		     { set; get;}

		int Columns 
		     { set; get;}

		int NumberOfSegments
		     {get;}

		SegmentOrder StepPattern
		     {set; get;}

		IGridCoordinates CurrentSegment
		     {set; get;}

		IGridCoordinates FirstSegment
		     {get;}

		IGridCoordinates LastSegment
		     {get;}


		#endregion

		#region methods

		//! IGridCoordinates return type and parameters

		bool NextSegment(ref IGridCoordinates gridCoordinates);

		bool PreviousSegment(ref IGridCoordinates gridCoordinates);

		bool AboveSegment(ref IGridCoordinates gridCoordinates);

		bool BelowSegment(ref IGridCoordinates gridCoordinates);

		bool RightSegment(ref IGridCoordinates gridCoordinates);

		bool LeftSegment(ref IGridCoordinates gridCoordinates);


		//! IGridCoordinate return type and no parameter

		IGridCoordinates NextSegment();

		IGridCoordinates PreviousSegment();

		IGridCoordinates AboveSegment();

		IGridCoordinates BelowSegment();

		IGridCoordinates RightSegment();

		IGridCoordinates LeftSegment();


		//! Int return type and dummy parameter

		int PreviousSegment(bool dummy);

		/// <summary>
		/// This takes a value packed as (row &lt;&lt; 16) + column and makes that cell the current
		/// segment.
		/// </summary>
		void ConvertSegmentIndex(int cursorValue);

		#endregion
	}
}
