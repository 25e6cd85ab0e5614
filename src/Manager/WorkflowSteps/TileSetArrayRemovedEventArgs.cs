/*
 * Event data naming the one tile set array layer group that was removed. It is set once in the
 * constructor and is read-only to subscribers.
 */
using System;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public class TileSetArrayRemovedEventArgs : EventArgs
    {
        #region Public Properties


        public ILayerGroup TileSetArrayRemoved { get; private set; }

        #endregion Public Properties

        #region Constructors

        public TileSetArrayRemovedEventArgs(ILayerGroup tileSetArray)
        {
            this.TileSetArrayRemoved = tileSetArray;
        }

        #endregion Constructors


    }
}
