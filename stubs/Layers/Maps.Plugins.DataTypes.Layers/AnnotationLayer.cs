// Stand-in for the host's annotation layer implementation (Maps.Plugins.DataTypes.Layers): a rectangle on the stage
// in the in-memory layer tree (an array tomography section is one).
using System.Windows;
using System.Windows.Media;
using Maps.Common.Extensions;
using Maps.Plugins.Interfaces;
using Rendario.Applications.Perseus.Base.Types;
using Color = System.Drawing.Color;

namespace Maps.Plugins.DataTypes.Layers
{
    public class AnnotationLayer : VisibleLayerBase, IAnnotationLayer, IFontFormatLayer
    {
        private Position origin;
        private Angle rotation;
        private Length width;
        private Length height;
        private Matrix transform = Matrix.Identity;
        private Color color = Color.White;
        private double fillOpacity;
        private string notes = string.Empty;
        private bool displayNotesInCenter;

        /// <summary>
        /// Creates a rectangle centered on the origin (whose R is the stage rotation it was drawn at), turned by the
        /// rotation.
        /// </summary>
        public AnnotationLayer(string displayName, Position origin, Angle rotation, Length width, Length height)
            : base(displayName)
        {
            this.origin = origin;
            this.rotation = rotation;
            this.width = width;
            this.height = height;
        }

        public Position Origin
        {
            get => this.origin;
            set
            {
                this.origin = value;
                this.OnPropertyChanged(nameof(this.Origin));
                this.OnPropertyChanged(nameof(this.StagePosition));
            }
        }

        public PositionValue StagePosition
        {
            get
            {
                var stageRotation = this.StageRotation;
                var matrix = Matrix.Identity;
                matrix.Rotate(stageRotation.Degrees);
                matrix.Append(this.transform);
                var point = matrix.Transform(new Point(this.origin.X?.Meters ?? 0.0, this.origin.Y?.Meters ?? 0.0));
                return new Position(Length.FromMeters(point.X), Length.FromMeters(point.Y), this.origin.Z, stageRotation, this.origin.AT, this.origin.BT)
                    .ToPluginType();
            }
        }

        public Angle Rotation
        {
            get => this.rotation;
            set
            {
                if (this.Set(ref this.rotation, value, nameof(this.Rotation)))
                {
                    this.OnPropertyChanged(nameof(this.LayerRotation));
                }
            }
        }

        public Angle LayerRotation => this.rotation;

        public Angle StageRotation => this.origin.R ?? Angle.Empty;

        public Length Width
        {
            get => this.width;
            set => this.Set(ref this.width, value, nameof(this.Width));
        }

        public Length Height
        {
            get => this.height;
            set => this.Set(ref this.height, value, nameof(this.Height));
        }

        public Matrix Transform => this.transform;

        public Color Color
        {
            get => this.color;
            set => this.Set(ref this.color, value, nameof(this.Color));
        }

        public double FillOpacity
        {
            get => this.fillOpacity;
            set => this.Set(ref this.fillOpacity, value, nameof(this.FillOpacity));
        }

        public string Notes
        {
            get => this.notes;
            set => this.Set(ref this.notes, value, nameof(this.Notes));
        }

        public bool DisplayNotesInCenter
        {
            get => this.displayNotesInCenter;
            set => this.Set(ref this.displayNotesInCenter, value, nameof(this.DisplayNotesInCenter));
        }

        public FontFormat FontFormat { get; } = new FontFormat();

        /// <summary>Gives the layer the transform (the source names who applies it).</summary>
        public void ApplyTransform(Matrix transform, string source)
        {
            this.transform = transform;
            this.OnPropertyChanged(nameof(this.Transform));
            this.OnPropertyChanged(nameof(this.StagePosition));
        }

        protected override void MoveBy(Length xDelta, Length yDelta, Angle rDelta)
        {
            this.Origin = MovedBy(this.origin, xDelta, yDelta);
            this.Rotation = this.rotation + rDelta;
        }
    }
}
