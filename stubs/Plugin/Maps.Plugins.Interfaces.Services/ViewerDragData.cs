// Stand-in for the host's description of an area dragged in the viewer (Maps.Plugins.Interfaces.Services): its centre, size and the viewer's rotation.
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Interfaces.Services
{
    /// <summary>An area the user dragged in the viewer.</summary>
    public class ViewerDragData
    {
        public ViewerDragData(double x, double y, Length width, Length height, Angle viewerRotation)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            ViewerRotation = viewerRotation;
        }

        /// <summary>Stage X of the area's centre, in meters.</summary>
        public double X { get; }

        /// <summary>Stage Y of the area's centre, in meters.</summary>
        public double Y { get; }

        public Length Width { get; }

        public Length Height { get; }

        /// <summary>The viewer's rotation when the area was dragged.</summary>
        public Angle ViewerRotation { get; }
    }
}
