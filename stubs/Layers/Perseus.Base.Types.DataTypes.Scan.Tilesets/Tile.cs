// Stand-in for the host's tile of a tile set (Perseus.Base.Types.DataTypes.Scan.Tilesets): one image position of a
// tile layer, acquired or not.
namespace Perseus.Base.Types.DataTypes.Scan.Tilesets
{
    public class Tile
    {
        public Tile(int row, int column)
        {
            this.Row = row;
            this.Column = column;
        }

        public int Row { get; }

        public int Column { get; }

        /// <summary>True once the microscope has imaged the tile (set by its tile layer).</summary>
        public bool IsAcquired { get; internal set; }
    }
}
