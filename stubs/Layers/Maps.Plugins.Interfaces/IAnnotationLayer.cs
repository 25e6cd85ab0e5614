// Stand-in for the host's annotation layer (Maps.Plugins.Interfaces): a rectangle drawn on the stage (a section).
using System.Windows.Media;
using Color = System.Drawing.Color;
using Maps.Plugins.DataTypes;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Interfaces
{
    public interface IAnnotationLayer : IVisibleLayer
    {
        /// <summary>The center of the rectangle, before the stage rotation and the transform; R is the stage rotation.</summary>
        Position Origin { get; set; }

        /// <summary>Where the rectangle is on the stage: the origin turned by the stage rotation and the transform.</summary>
        PositionValue StagePosition { get; }

        /// <summary>The rotation of the rectangle.</summary>
        Angle Rotation { get; set; }

        /// <summary>The rotation of the rectangle itself (the same as Rotation).</summary>
        Angle LayerRotation { get; }

        /// <summary>The stage rotation the rectangle was drawn at.</summary>
        Angle StageRotation { get; }

        Length Width { get; }

        Length Height { get; }

        /// <summary>The 2D transform applied to the layer (identity unless one was applied).</summary>
        Matrix Transform { get; }

        Color Color { get; set; }

        double FillOpacity { get; set; }

        string Notes { get; set; }

        bool DisplayNotesInCenter { get; set; }

        void ApplyTransform(Matrix transform, string source);
    }
}
