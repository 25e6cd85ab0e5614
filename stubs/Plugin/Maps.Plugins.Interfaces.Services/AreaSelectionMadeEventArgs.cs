// Stand-in for the host's event data of an area selection in the viewer (Maps.Plugins.Interfaces.Services).
using System;

namespace Maps.Plugins.Interfaces.Services
{
    /// <summary>Raised by IViewerService.AreaSelectionMade when the user has dragged an area.</summary>
    public class AreaSelectionMadeEventArgs : EventArgs
    {
        public AreaSelectionMadeEventArgs(ViewerDragData dragData)
        {
            DragData = dragData;
        }

        public ViewerDragData DragData { get; }
    }
}
