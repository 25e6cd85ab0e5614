/*
 * Contract for registering sections and tilesets for cleanup, correcting section order, and
 * reporting when a sample array group is deleted.
 */
using System;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces
{
    public interface IArrayTomoCleanUpService
    {
        void RegisterSectionCleanup(IAnnotationLayer section);
        void RegisterTileSetCleanUp(ITileLayer tileSet);
        void CorrectSectionOrder();
        event EventHandler SampleArrayGroupDeleted;
    }
}
