// Stand-in for the host's layer tree service (Maps.Plugins.Interfaces.Services): create, find, move and delete layers
// and groups, with their events.
using System;
using System.Collections.Generic;
using Maps.Plugins.Interfaces;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Interfaces.Services
{
    public interface ILayersManagerService
    {
        /// <summary>A layer was added to the tree.</summary>
        event EventHandler<LayerEventArgs> LayerAdded;

        /// <summary>A layer is about to be removed from the tree (it is still there).</summary>
        event EventHandler<LayerEventArgs> LayerBeingRemoved;

        /// <summary>A layer was removed from the tree.</summary>
        event EventHandler<LayerEventArgs> LayerRemoved;

        /// <summary>A layer moved in the tree.</summary>
        event EventHandler<LayerEventArgs> LayerMoved;

        /// <summary>Tiles of a tile layer were acquired (or reset).</summary>
        event EventHandler<LayerEventArgs> TileLayerAcquiredChanged;

        /// <summary>A tile layer's acquisition was reset.</summary>
        event EventHandler<TileLayerEventArgs> TileLayerReset;

        /// <summary>
        /// Creates a group at the end of the parent group (of the tree's root when parent is null). The callback sets
        /// the new group up before LayerAdded is raised.
        /// </summary>
        ILayerGroup CreateLayerGroup(string name, ILayerGroup parent = null, bool select = false, Action<ILayerGroup> creationCallback = null);

        /// <summary>Creates an annotation layer (a rectangle) at the end of the parent group.</summary>
        IAnnotationLayer CreateAnnotationLayer(string name, ILayerGroup parent, Position position, Angle rotation, Length width, Length height,
            IAnnotationManager annotationManager, bool hiddenInTreeview, bool isEllipse, bool showCrosshair, bool showName);

        /// <summary>The layer with the guid anywhere in the tree, or null.</summary>
        ILayer FindLayer(Guid layerGuid);

        /// <summary>The group holding the layer with the guid, or null (root layer or not found).</summary>
        ILayerGroup FindParent(Guid layerGuid);

        IEnumerable<ILayerGroup> GetRootLayerGroups();

        /// <summary>Every layer of the tree, groups included, parents before their children.</summary>
        IEnumerable<ILayer> GetAllLayers();

        /// <summary>Moves the layer into the group at the index.</summary>
        void MoveLayer(ILayer layer, ILayerGroup targetGroup, int index);

        /// <summary>Moves the layer one place back (towards index 0) among its siblings.</summary>
        void MoveLayerBack(ILayer layer);

        /// <summary>Deletes the layer and everything in it from the tree.</summary>
        void DeleteLayer(ILayer layer);

        /// <summary>The tile layer manager that serves the tile layer.</summary>
        ITileLayerManager GetTileLayerManager(ITileLayer tileLayer);
    }
}
