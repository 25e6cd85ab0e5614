// Stand-in for the host's viewer (Maps.Plugins.Services): keeps its field of view and rotation; a host or test raises its area selections.
using System;
using System.Drawing;
using System.Windows.Media;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Services
{
    /// <summary>
    ///     The stand-in viewer: keeps a field of view (centre and size) and a rotation that the centring and rotating
    ///     calls change; MakeAreaSelection raises AreaSelectionMade; GetImageFromFov answers with ImageProvider's image,
    ///     or a blank image of the field of view's size in pixels.
    /// </summary>
    public class InMemoryViewerService : IViewerService
    {
        private FovRectangle fieldOfView;
        private Angle viewerRotation;

        public InMemoryViewerService()
        {
            this.fieldOfView = new FovRectangle(Length.Empty, Length.Empty, Length.FromMicrometers(100), Length.FromMicrometers(100), Angle.Empty, Angle.Empty);
        }

        public event EventHandler<AreaSelectionMadeEventArgs> AreaSelectionMade;

        /// <summary>The field of view (a copy, FovRectangle being a struct).</summary>
        public FovRectangle ActualFieldOfView
        {
            get { return fieldOfView; }
        }

        public Angle ViewerRotation
        {
            get { return viewerRotation; }
        }

        /// <summary>The layer the view was last centred on (CenterOn or CenterAndZoomOn), or null.</summary>
        public ILayer LastCenteredLayer { get; private set; }

        /// <summary>Makes the image GetImageFromFov answers with (null: a blank image).</summary>
        public Func<FovRectangle, Length, Bitmap> ImageProvider { get; set; }

        /// <summary>The user dragged an area: raises AreaSelectionMade.</summary>
        public void MakeAreaSelection(ViewerDragData dragData)
        {
            AreaSelectionMade?.Invoke(this, new AreaSelectionMadeEventArgs(dragData));
        }

        public void CenterOn(ILayer layer, bool animate)
        {
            LastCenteredLayer = layer;
            MoveCenterTo(layer);
        }

        public void CenterOn(FovRectangle fieldOfView, bool animate)
        {
            this.fieldOfView.X = fieldOfView.X;
            this.fieldOfView.Y = fieldOfView.Y;
        }

        public void CenterAndZoomOn(ILayer layer, bool animate)
        {
            LastCenteredLayer = layer;
            MoveCenterTo(layer);

            var annotation = layer as IAnnotationLayer;
            if (annotation != null)
            {
                fieldOfView.Width = new LengthValue(annotation.Width.Meters);
                fieldOfView.Height = new LengthValue(annotation.Height.Meters);
                return;
            }

            var tileLayer = layer as ITileLayer;
            if (tileLayer != null)
            {
                var width = tileLayer.TotalHfw.Meters;
                var height = tileLayer.Columns > 0 ? width * tileLayer.Rows / tileLayer.Columns : width;
                fieldOfView.Width = new LengthValue(width);
                fieldOfView.Height = new LengthValue(height);
            }
        }

        public void RotateTo(ILayer layer, bool animate)
        {
            var annotation = layer as IAnnotationLayer;
            if (annotation != null)
            {
                viewerRotation = annotation.Rotation + annotation.StageRotation;
                return;
            }

            var tileLayer = layer as ITileLayer;
            if (tileLayer != null)
            {
                viewerRotation = Angle.FromRadians(tileLayer.ScanRotation.Radians);
            }
        }

        public void RotateViewer(float degrees, bool animate)
        {
            viewerRotation = Angle.FromDegrees(degrees);
        }

        public void RotateViewerAt(double degrees, System.Windows.Point center)
        {
            viewerRotation = viewerRotation + Angle.FromDegrees(degrees);

            // the point stays where it is: the view's centre turns about it
            var rotation = Matrix.Identity;
            rotation.RotateAt(degrees, center.X, center.Y);
            var newCenter = rotation.Transform(new System.Windows.Point(fieldOfView.X.Meters, fieldOfView.Y.Meters));
            fieldOfView.X = new LengthValue(newCenter.X);
            fieldOfView.Y = new LengthValue(newCenter.Y);
        }

        /// <summary>Whether the user may select layers in the viewer (SetLayerSelectionState).</summary>
        public bool LayerSelectionEnabled { get; private set; } = true;

        public void SetLayerSelectionState(bool enabled)
        {
            LayerSelectionEnabled = enabled;
        }

        public Bitmap GetImageFromFov(FovRectangle fieldOfView, Length pixelSize)
        {
            if (ImageProvider != null)
            {
                return ImageProvider(fieldOfView, pixelSize);
            }

            var width = PixelCount(fieldOfView.Width.Meters, pixelSize.Meters);
            var height = PixelCount(fieldOfView.Height.Meters, pixelSize.Meters);
            return new Bitmap(width, height);
        }

        private static int PixelCount(double length, double pixelSize)
        {
            if (pixelSize <= 0 || double.IsNaN(length / pixelSize))
            {
                return 1;
            }

            return (int)Math.Max(1, Math.Min(16384, Math.Round(Math.Abs(length / pixelSize))));
        }

        private void MoveCenterTo(ILayer layer)
        {
            PositionValue? center = null;
            var annotation = layer as IAnnotationLayer;
            if (annotation != null)
            {
                center = annotation.StagePosition;
            }

            var tileLayer = layer as ITileLayer;
            if (tileLayer != null)
            {
                center = tileLayer.Origin;
            }

            if (center.HasValue && center.Value.X.HasValue && center.Value.Y.HasValue)
            {
                fieldOfView.X = center.Value.X.Value;
                fieldOfView.Y = center.Value.Y.Value;
            }
        }
    }
}
