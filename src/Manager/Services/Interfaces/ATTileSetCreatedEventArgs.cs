/*
 * Event data that pairs a newly created tile layer with the section annotation containing it. Both
 * values are set in the constructor and can only be changed inside the class.
 */
using System;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces
{
    public class ATTileSetCreatedEventArgs : EventArgs
    {
        public ITileLayer NewTileLayer { get; private set; }
        public IAnnotationLayer ContainingSection { get; private set; }

        public ATTileSetCreatedEventArgs(ITileLayer tileLayer, IAnnotationLayer containingSection)
        {
            this.NewTileLayer = tileLayer;
            this.ContainingSection = containingSection;
        }
    }
}
