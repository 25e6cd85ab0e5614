// Stand-in for the host's answer to an area-selection request in the viewer (Maps.Plugins.Interfaces.Services): the dragged area and, when asked for, its image.
using System.Drawing;

namespace Maps.Plugins.Interfaces.Services
{
    /// <summary>What IViewerInteractionService.RequestImageFromAreaSelection / RequestRegionFromViewer answer.</summary>
    public class AreaSelectionDetails
    {
        public AreaSelectionDetails(ViewerDragData dragData, Bitmap image)
        {
            DragData = dragData;
            Image = image;
        }

        private AreaSelectionDetails()
        {
            Canceled = true;
        }

        /// <summary>The answer when the user cancelled the selection.</summary>
        public static AreaSelectionDetails CanceledSelection
        {
            get { return new AreaSelectionDetails(); }
        }

        public bool Canceled { get; }

        public ViewerDragData DragData { get; }

        /// <summary>The viewer's image of the area (null when only the region was asked for).</summary>
        public Bitmap Image { get; }
    }
}
