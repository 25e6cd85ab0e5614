// Stand-in for the host's visible layer implementation (Maps.Plugins.DataTypes.Layers): a layer drawn in the viewer;
// Drag does what a user's drag in the viewer does.
using System;
using Maps.Plugins.Interfaces;
using Rendario.Applications.Perseus.Base.Types;
using Maps.Common.Extensions;

namespace Maps.Plugins.DataTypes.Layers
{
    public abstract class VisibleLayerBase : LayerBase, IVisibleLayer
    {
        protected VisibleLayerBase(string displayName)
            : base(displayName)
        {
        }

        public event EventHandler DragStarted;

        public event EventHandler<LayerDraggedEventArgs> DragFinished;

        /// <summary>
        /// Drags the layer as a user does in the viewer: raises DragStarted, moves and turns the layer by the deltas,
        /// then raises DragFinished with them.
        /// </summary>
        public void Drag(Length xDelta, Length yDelta, Angle rDelta)
        {
            this.DragStarted?.Invoke(this, EventArgs.Empty);
            this.MoveBy(xDelta, yDelta, rDelta);
            this.DragFinished?.Invoke(this, new LayerDraggedEventArgs(xDelta.ToPluginType(), yDelta.ToPluginType(), rDelta.ToPluginType()));
        }

        /// <summary>Moves and turns the layer by the deltas (what a drag changes).</summary>
        protected abstract void MoveBy(Length xDelta, Length yDelta, Angle rDelta);

        /// <summary>The position moved by the deltas; its Z, rotation and tilts are kept.</summary>
        protected static Position MovedBy(Position current, Length xDelta, Length yDelta)
        {
            return new Position((current.X ?? Length.Empty) + xDelta, (current.Y ?? Length.Empty) + yDelta, current.Z, current.R, current.AT, current.BT);
        }
    }
}
