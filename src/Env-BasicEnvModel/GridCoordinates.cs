namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// A segment position in a measurement grid. The coordinate packs the row in the upper and the
    /// column in the lower 16 bits, as the GridCursor parameter holds it.
    /// </summary>
    public class GridCoordinates : IGridCoordinates
    {
        private int row;
        private int column;

        public GridCoordinates(int row, int column)
        {
            this.row = row;
            this.column = column;
        }

        public GridCoordinates(int coordinate)
        {
            this.row = (short)(coordinate >> 16);
            this.column = (short)((coordinate << 16) >> 16);
        }

        public int Row
        {
            get { return row; }
            set { row = value; }
        }

        public int Column
        {
            get { return column; }
            set { column = value; }
        }

        public int Coordinate
        {
            get { return (row << 16) + column; }
        }
    }
}
