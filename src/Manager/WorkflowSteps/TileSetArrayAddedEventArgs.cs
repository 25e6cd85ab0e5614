/*
 * Event data naming the one tile set array layer group that was added. It is set once in the
 * constructor and is read-only to subscribers.
 */
using System;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public class TileSetArrayAddedEventArgs : EventArgs
    {
        #region Public Properties


        public ILayerGroup TileSetArrayAdded { get; private set; }

        #endregion Public Properties

        #region Constructors

        public TileSetArrayAddedEventArgs(ILayerGroup tileSetArray)
        {
            this.TileSetArrayAdded = tileSetArray;
        }

        #endregion Constructors


    }
}
