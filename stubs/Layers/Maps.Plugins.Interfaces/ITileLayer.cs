// Stand-in for the host's tile layer (Maps.Plugins.Interfaces): a tile set, rows x columns of tiles to acquire.
using System;
using Maps.Plugins.DataTypes;

namespace Maps.Plugins.Interfaces
{
    public interface ITileLayer : IVisibleLayer
    {
        /// <summary>The center of the tile set on the stage; R is the stage rotation.</summary>
        PositionValue Origin { get; set; }

        AngleValue ScanRotation { get; set; }

        /// <summary>The horizontal field width of one tile.</summary>
        LengthValue TileHfw { get; set; }

        /// <summary>The width of the whole tile set.</summary>
        LengthValue TotalHfw { get; }

        uint Rows { get; set; }

        uint Columns { get; set; }

        /// <summary>Overlap of neighbouring tiles, in percent.</summary>
        double HorizontalOverlap { get; }

        /// <summary>Overlap of neighbouring tiles, in percent.</summary>
        double VerticalOverlap { get; }

        bool HasAcquiredTiles { get; }

        bool AllTilesAreAcquired { get; }

        bool DisableAutoStitching { get; set; }

        int FirstPlaneIndex { get; set; }

        int DisplayPlaneIndex { get; set; }

        int ReferencePlaneIndex { get; set; }

        /// <summary>Forgets the acquired images: every tile is to acquire again.</summary>
        void Reset();

        event EventHandler AcquisitionProgressChanged;

        event EventHandler<LocationChangedEventArgs> OriginChanged;

        event EventHandler<RotatedEventArgs> ScanRotationChanged;
    }
}
