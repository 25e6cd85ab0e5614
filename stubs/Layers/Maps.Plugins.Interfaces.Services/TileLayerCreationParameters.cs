// Stand-in for the host's tile layer creation parameters (Maps.Plugins.Interfaces.Services): where and how big a new
// tile layer is.
using Maps.Plugins.Interfaces;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Interfaces.Services
{
    public class TileLayerCreationParameters
    {
        public TileLayerCreationParameters(string name, ILayerGroup targetGroup, Position origin, Length width, Length height, Angle areaRotation,
            ITileLayerManager tileLayerManager, Length? tileHfw, string defaultName, bool select)
            : this(origin, select)
        {
            this.Name = name;
            this.TargetGroup = targetGroup;
            this.Width = width;
            this.Height = height;
            this.AreaRotation = areaRotation;
            this.TileLayerManager = tileLayerManager;
            this.TileHfw = tileHfw;
            this.DefaultName = defaultName;
        }

        public TileLayerCreationParameters(Position origin, bool select)
        {
            this.Origin = origin;
            this.Select = select;
        }

        public Position Origin { get; set; }

        public bool Select { get; set; }

        public string Name { get; set; }

        /// <summary>The name used when Name is empty.</summary>
        public string DefaultName { get; set; }

        public ILayerGroup TargetGroup { get; set; }

        public Length Width { get; set; }

        public Length Height { get; set; }

        public Angle AreaRotation { get; set; }

        public ITileLayerManager TileLayerManager { get; set; }

        /// <summary>The field width of one tile; null takes the tile layer manager's.</summary>
        public Length? TileHfw { get; set; }

        /// <summary>Rows of tiles; null works them out from Height and the tile field width.</summary>
        public uint? Rows { get; set; }

        /// <summary>Columns of tiles; null works them out from Width and the tile field width.</summary>
        public uint? Columns { get; set; }
    }
}
