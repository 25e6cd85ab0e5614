/*
 * Event data for a change in the available tile set arrays, carrying the arrays as a list of layer
 * groups.
 */
using System;
using System.Collections.Generic;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public class AvailableTileSetArraysChangedEventArgs : EventArgs
    {
        #region Public Properties


        public IList<ILayerGroup> TileSetArrays { get; private set; }

        #endregion Public Properties

        #region Constructors

        public AvailableTileSetArraysChangedEventArgs(IList<ILayerGroup> tileSetArrays)
        {
            // The list reference is stored as passed, so later edits to that list show through
            // this property.
            this.TileSetArrays = tileSetArrays;
        }

        #endregion Constructors


    }
}
