/*
 * Contract for the grid of segments: its dimensions, lookup by a linear cursor or by row and
 * column, the active segment, shared colours and data clearing.
 */
using System.Drawing;

namespace PRIROLOR.BasicEnv.Presentation
{
	public interface ISegments
	{
		short Rows { get; set; }
		short Columns { get; set; }
		short Count { get; }
		
		ISegment Segment( int cursor );
		ISegment Segment( short row, short column);
		ISegment ActiveSegment { get; }
		bool Visible { set;	}
		
		Color TextColor { get; set;	}
		Color RunningColor { get; set; }
		Color PausedColor { get; set; }
		Color StoredColor { get; set; }
		
		void ClearData();
	}
}
