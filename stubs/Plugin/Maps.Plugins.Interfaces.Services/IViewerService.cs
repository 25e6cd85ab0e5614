// Stand-in for the host's viewer (Maps.Plugins.Interfaces.Services): its field of view and rotation, centring, and images of a region.
using System;
using System.Drawing;
using Maps.Plugins.Interfaces;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Interfaces.Services
{
    /// <summary>The host's image viewer.</summary>
    public interface IViewerService
    {
        /// <summary>The viewer's current field of view (a copy: change it and hand it to CenterOn).</summary>
        FovRectangle ActualFieldOfView { get; }

        /// <summary>The viewer's current rotation.</summary>
        Angle ViewerRotation { get; }

        /// <summary>Raised when the user has dragged an area in the viewer.</summary>
        event EventHandler<AreaSelectionMadeEventArgs> AreaSelectionMade;

        /// <summary>Centres the view on the layer.</summary>
        void CenterOn(ILayer layer, bool animate);

        /// <summary>Centres the view on the field of view's centre.</summary>
        void CenterOn(FovRectangle fieldOfView, bool animate);

        /// <summary>Centres the view on the layer and zooms to it.</summary>
        void CenterAndZoomOn(ILayer layer, bool animate);

        /// <summary>Rotates the view to the layer's rotation.</summary>
        void RotateTo(ILayer layer, bool animate);

        /// <summary>Rotates the view to the given angle in degrees.</summary>
        void RotateViewer(float degrees, bool animate);

        /// <summary>Rotates the view by the given degrees about a stage point (meters).</summary>
        void RotateViewerAt(double degrees, System.Windows.Point center);

        /// <summary>Whether the user can select layers by clicking in the viewer.</summary>
        void SetLayerSelectionState(bool enabled);

        /// <summary>The viewer's image of the field of view, at the given pixel size.</summary>
        Bitmap GetImageFromFov(FovRectangle fieldOfView, Length pixelSize);
    }
}
