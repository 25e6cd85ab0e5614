// Stand-in for the host's tile layer implementation (Maps.Plugins.DataTypes.Layers.MicroscopeImageLayer): a tile set
// of the in-memory layer tree, rows x columns of tiles that the acquisition marks acquired.
using System;
using System.Collections.Generic;
using System.Linq;
using Maps.Common.Extensions;
using Maps.Plugins.Interfaces;
using Perseus.Base.Types.DataTypes.Scan.Tilesets;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.DataTypes.Layers.MicroscopeImageLayer
{
    public class TileLayer : VisibleLayerBase, ITileLayer
    {
        private readonly object tilesLock = new object();
        private List<Tile> tiles = new List<Tile>();
        private PositionValue origin;
        private AngleValue scanRotation;
        private LengthValue tileHfw;
        private uint rows;
        private uint columns;
        private bool disableAutoStitching;
        private int firstPlaneIndex;
        private int displayPlaneIndex;
        private int referencePlaneIndex;

        /// <summary>
        /// Creates a tile set centered on the origin covering width x height with tiles of the field width (square
        /// tiles); rows and columns, when given, override what the area needs.
        /// </summary>
        public TileLayer(string displayName, Position origin, Length width, Length height, Angle scanRotation, Length tileHfw,
            ITileLayerManager tileLayerManager, uint? rows = null, uint? columns = null)
            : base(displayName)
        {
            this.origin = origin.ToPluginType();
            this.scanRotation = scanRotation.ToPluginType();
            this.tileHfw = tileHfw.ToPluginType();
            this.AreaWidth = width;
            this.AreaHeight = height;
            this.TileLayerManager = tileLayerManager;
            this.PluginGuid = tileLayerManager?.PluginGuid ?? Guid.Empty;
            this.rows = rows ?? this.TilesNeeded(height);
            this.columns = columns ?? this.TilesNeeded(width);
            this.RebuildTiles();
        }

        public event EventHandler AcquisitionProgressChanged;

        public event EventHandler<LocationChangedEventArgs> OriginChanged;

        public event EventHandler<RotatedEventArgs> ScanRotationChanged;

        /// <summary>The tile layer manager (microscope) that serves the layer.</summary>
        public ITileLayerManager TileLayerManager { get; internal set; }

        /// <summary>The area the tile set was asked to cover.</summary>
        public Length AreaWidth { get; private set; }

        /// <summary>The area the tile set was asked to cover.</summary>
        public Length AreaHeight { get; private set; }

        public PositionValue Origin
        {
            get => this.origin;
            set
            {
                var old = this.origin;
                this.origin = value;
                this.OnPropertyChanged(nameof(this.Origin));
                var xDelta = (value.X?.Meters ?? 0.0) - (old.X?.Meters ?? 0.0);
                var yDelta = (value.Y?.Meters ?? 0.0) - (old.Y?.Meters ?? 0.0);
                this.OriginChanged?.Invoke(this, new LocationChangedEventArgs(new LengthValue(xDelta), new LengthValue(yDelta)));
            }
        }

        public AngleValue ScanRotation
        {
            get => this.scanRotation;
            set
            {
                var old = this.scanRotation;
                this.scanRotation = value;
                this.OnPropertyChanged(nameof(this.ScanRotation));
                this.ScanRotationChanged?.Invoke(this, new RotatedEventArgs(new AngleValue(value.Radians - old.Radians)));
            }
        }

        /// <summary>The field width of one tile; changing it works out the rows and columns the area needs again.</summary>
        public LengthValue TileHfw
        {
            get => this.tileHfw;
            set
            {
                this.tileHfw = value;
                this.rows = this.TilesNeeded(this.AreaHeight);
                this.columns = this.TilesNeeded(this.AreaWidth);
                this.RebuildTiles();
                this.OnPropertyChanged(nameof(this.TileHfw));
                this.OnPropertyChanged(nameof(this.TotalHfw));
            }
        }

        /// <summary>The width of the whole tile set: the columns, less their overlaps.</summary>
        public LengthValue TotalHfw => new LengthValue(this.Span(this.columns, this.HorizontalOverlap));

        public uint Rows
        {
            get => this.rows;
            set
            {
                this.rows = Math.Max(1u, value);
                this.RebuildTiles();
                this.OnPropertyChanged(nameof(this.Rows));
            }
        }

        public uint Columns
        {
            get => this.columns;
            set
            {
                this.columns = Math.Max(1u, value);
                this.RebuildTiles();
                this.OnPropertyChanged(nameof(this.Columns));
                this.OnPropertyChanged(nameof(this.TotalHfw));
            }
        }

        /// <summary>Overlap of neighbouring tiles, in percent.</summary>
        public double HorizontalOverlap { get; set; } = 10.0;

        /// <summary>Overlap of neighbouring tiles, in percent.</summary>
        public double VerticalOverlap { get; set; } = 10.0;

        public bool HasAcquiredTiles
        {
            get
            {
                lock (this.tilesLock)
                {
                    return this.tiles.Any(tile => tile.IsAcquired);
                }
            }
        }

        public bool AllTilesAreAcquired
        {
            get
            {
                lock (this.tilesLock)
                {
                    return this.tiles.Count > 0 && this.tiles.All(tile => tile.IsAcquired);
                }
            }
        }

        public bool DisableAutoStitching
        {
            get => this.disableAutoStitching;
            set => this.Set(ref this.disableAutoStitching, value, nameof(this.DisableAutoStitching));
        }

        public int FirstPlaneIndex
        {
            get => this.firstPlaneIndex;
            set => this.Set(ref this.firstPlaneIndex, value, nameof(this.FirstPlaneIndex));
        }

        public int DisplayPlaneIndex
        {
            get => this.displayPlaneIndex;
            set => this.Set(ref this.displayPlaneIndex, value, nameof(this.DisplayPlaneIndex));
        }

        public int ReferencePlaneIndex
        {
            get => this.referencePlaneIndex;
            set => this.Set(ref this.referencePlaneIndex, value, nameof(this.ReferencePlaneIndex));
        }

        /// <summary>Marks the tile at the index (row by row) acquired, as the microscope does when it has imaged it.</summary>
        public void MarkTileAcquired(int index)
        {
            lock (this.tilesLock)
            {
                this.tiles[index].IsAcquired = true;
            }

            this.OnAcquisitionChanged();
        }

        /// <summary>Marks every tile acquired, as a finished acquisition job does.</summary>
        public void MarkAllTilesAcquired()
        {
            lock (this.tilesLock)
            {
                this.tiles.ForEach(tile => tile.IsAcquired = true);
            }

            this.OnAcquisitionChanged();
        }

        /// <summary>Forgets the acquired images: every tile is to acquire again (the layer tree raises TileLayerReset).</summary>
        public void Reset()
        {
            lock (this.tilesLock)
            {
                this.tiles.ForEach(tile => tile.IsAcquired = false);
            }

            this.OnAcquisitionChanged();
            this.Owner?.OnTileLayerReset(this);
        }

        /// <summary>A copy of the tile set at the origin: its settings, none of its tiles acquired.</summary>
        internal TileLayer CreateCopy(string displayName, Position origin, Guid pluginGuid)
        {
            var copy = new TileLayer(displayName, origin, this.AreaWidth, this.AreaHeight, this.scanRotation.ToBaseType(), this.tileHfw.ToBaseType(),
                this.TileLayerManager, this.rows, this.columns)
            {
                HorizontalOverlap = this.HorizontalOverlap,
                VerticalOverlap = this.VerticalOverlap,
                DisableAutoStitching = this.disableAutoStitching,
                FirstPlaneIndex = this.firstPlaneIndex,
                DisplayPlaneIndex = this.displayPlaneIndex,
                ReferencePlaneIndex = this.referencePlaneIndex,
                Permissions = this.Permissions,
                PluginGuid = pluginGuid,
            };
            return copy;
        }

        protected override void MoveBy(Length xDelta, Length yDelta, Angle rDelta)
        {
            this.Origin = MovedBy(this.origin.ToBaseType(), xDelta, yDelta).ToPluginType();
            if (rDelta != Angle.Empty)
            {
                this.ScanRotation = (this.scanRotation.ToBaseType() + rDelta).ToPluginType();
            }
        }

        private void OnAcquisitionChanged()
        {
            this.OnPropertyChanged(nameof(this.HasAcquiredTiles));
            this.OnPropertyChanged(nameof(this.AllTilesAreAcquired));
            this.AcquisitionProgressChanged?.Invoke(this, EventArgs.Empty);
            this.Owner?.OnTileLayerAcquiredChanged(this);
        }

        /// <summary>How many tiles (with their overlap) it takes to cover the length.</summary>
        private uint TilesNeeded(Length length)
        {
            var hfw = this.tileHfw.Meters;
            if (hfw <= 0.0 || length.Meters <= hfw)
            {
                return 1;
            }

            var step = hfw * (1.0 - (this.HorizontalOverlap / 100.0));
            return 1 + (uint)Math.Ceiling(((length.Meters - hfw) / step) - 1e-9);
        }

        private double Span(uint count, double overlapPercent)
        {
            var hfw = this.tileHfw.Meters;
            return hfw + ((count - 1) * hfw * (1.0 - (overlapPercent / 100.0)));
        }

        private void RebuildTiles()
        {
            lock (this.tilesLock)
            {
                var old = this.tiles;
                var rebuilt = new List<Tile>();
                for (var row = 0; row < (int)this.rows; row++)
                {
                    for (var column = 0; column < (int)this.columns; column++)
                    {
                        var tile = new Tile(row, column);
                        tile.IsAcquired = old.Any(o => o.Row == row && o.Column == column && o.IsAcquired);
                        rebuilt.Add(tile);
                    }
                }

                this.tiles = rebuilt;
            }
        }
    }
}
