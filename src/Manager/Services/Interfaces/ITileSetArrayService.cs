/*
 * Declares tile set array state that a view can bind to, with a change event for each of the four
 * state properties. It also queues and dequeues the current array. Whole arrays and single tile
 * sets can be registered for synchronization.
 */
using Maps.Plugins.Interfaces;
using System;
using System.Collections.ObjectModel;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces
{
    public interface ITileSetArrayService
    {
        bool AnyTilesetsAcquiredYet { get; }
        event EventHandler AnyTileSetsAcquiredYetChanged;

        bool TilesetSelected { get; }
        event EventHandler TilesetSelectedChanged;

        bool JobRunning { get; }
        event EventHandler JobRunningChanged;

        ApplyChangesOption ApplyChangesMode { get; set; }
        event EventHandler ApplyChangesModeChanged;

        ObservableCollection<ApplyChangesOption> EditOptions { get; }

        void QueueCurrentTileSetArray();
        void DeQueueCurrentTileSetArray();
        void RegisterTileSetArrayForSynchronization(ILayerGroup tileSetArrayGroup);
        void RegisterTileSetForSynchronization(ITileLayer tileLayer);
    }
}
