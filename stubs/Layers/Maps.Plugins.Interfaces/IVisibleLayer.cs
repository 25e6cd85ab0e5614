// Stand-in for the host's visible layer (Maps.Plugins.Interfaces): a layer drawn in the viewer, which the user can drag.
using System;

namespace Maps.Plugins.Interfaces
{
    public interface IVisibleLayer : ILayer
    {
        event EventHandler DragStarted;

        event EventHandler<LayerDraggedEventArgs> DragFinished;
    }
}
