// Stand-in for the host's layer tree service (Maps.Plugins.Interfaces.Services): an in-memory layer tree. Creates,
// finds, moves and deletes layers and groups; its events fire synchronously, on the caller's thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Maps.Plugins.DataTypes.Layers;
using Maps.Plugins.DataTypes.Layers.MicroscopeImageLayer;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Services.Layers
{
    public class LayersManagerService : ILayersManagerService
    {
        private readonly object treeLock = new object();
        private readonly List<ILayer> rootLayers = new List<ILayer>();

        public event EventHandler<LayerEventArgs> LayerAdded;

        public event EventHandler<LayerEventArgs> LayerBeingRemoved;

        public event EventHandler<LayerEventArgs> LayerRemoved;

        public event EventHandler<LayerEventArgs> LayerMoved;

        public event EventHandler<LayerEventArgs> TileLayerAcquiredChanged;

        public event EventHandler<TileLayerEventArgs> TileLayerReset;

        /// <summary>The tile layer manager of tile layers created without one (a plain one unless set).</summary>
        public ITileLayerManager DefaultTileLayerManager { get; set; } = new TileLayerManager(Guid.Empty);

        /// <summary>The layers at the root of the tree, back-most first.</summary>
        public IList<ILayer> RootLayers
        {
            get
            {
                lock (this.treeLock)
                {
                    return this.rootLayers.ToList();
                }
            }
        }

        /// <summary>
        /// Adds a layer made outside the tree (a tile layer, a test's layer) to the end of the group (of the root when
        /// the group is null), or at the index; raises LayerAdded.
        /// </summary>
        public void AddLayer(LayerBase layer, ILayerGroup parent = null, int? index = null)
        {
            this.Insert(layer, parent, index);
            this.LayerAdded?.Invoke(this, new LayerEventArgs(layer));
        }

        public ILayerGroup CreateLayerGroup(string name, ILayerGroup parent = null, bool select = false, Action<ILayerGroup> creationCallback = null)
        {
            var group = new LayerGroup(name);
            this.Insert(group, parent, null);
            creationCallback?.Invoke(group);
            this.LayerAdded?.Invoke(this, new LayerEventArgs(group));
            return group;
        }

        public IAnnotationLayer CreateAnnotationLayer(string name, ILayerGroup parent, Position position, Angle rotation, Length width, Length height,
            IAnnotationManager annotationManager, bool hiddenInTreeview, bool isEllipse, bool showCrosshair, bool showName)
        {
            var displayName = string.IsNullOrEmpty(name) ? annotationManager?.AnnotationDefaultName : name;
            var layer = new AnnotationLayer(displayName, position, rotation, width, height)
            {
                HiddenInTreeview = hiddenInTreeview,
            };

            if (annotationManager != null)
            {
                layer.PluginGuid = annotationManager.PluginGuid;
                if (!annotationManager.OnCreateNewAnnotationLayer(layer))
                {
                    return null;
                }
            }

            this.AddLayer(layer, parent);
            return layer;
        }

        public ILayer FindLayer(Guid layerGuid)
        {
            return this.GetAllLayers().FirstOrDefault(layer => layer.Guid == layerGuid);
        }

        public ILayerGroup FindParent(Guid layerGuid)
        {
            lock (this.treeLock)
            {
                return this.FindParentUnlocked(layerGuid, out _);
            }
        }

        public IEnumerable<ILayerGroup> GetRootLayerGroups()
        {
            lock (this.treeLock)
            {
                return this.rootLayers.OfType<ILayerGroup>().ToList();
            }
        }

        public IEnumerable<ILayer> GetAllLayers()
        {
            lock (this.treeLock)
            {
                var result = new List<ILayer>();
                AddWithDescendants(this.rootLayers, result);
                return result;
            }
        }

        public void MoveLayer(ILayer layer, ILayerGroup targetGroup, int index)
        {
            lock (this.treeLock)
            {
                var source = this.SiblingsOf(layer);
                var target = targetGroup == null ? this.rootLayers : ChildrenOf(targetGroup);
                if (target == null || (layer is ILayerGroup group && (group == targetGroup || Contains(group, targetGroup))))
                {
                    throw new InvalidOperationException($"Cannot move {layer} into {targetGroup}.");
                }

                source.Remove(layer);
                target.Insert(Math.Max(0, Math.Min(index, target.Count)), layer);
            }

            this.LayerMoved?.Invoke(this, new LayerEventArgs(layer));
        }

        public void MoveLayerBack(ILayer layer)
        {
            lock (this.treeLock)
            {
                var siblings = this.SiblingsOf(layer);
                var index = siblings.IndexOf(layer);
                if (index <= 0)
                {
                    return;
                }

                siblings.RemoveAt(index);
                siblings.Insert(index - 1, layer);
            }

            this.LayerMoved?.Invoke(this, new LayerEventArgs(layer));
        }

        /// <summary>
        /// Deletes the layer: raises LayerBeingRemoved, deletes its children (each the same way), takes it out of the
        /// tree, raises its Destroyed and then LayerRemoved. A layer not in the tree is ignored.
        /// </summary>
        public void DeleteLayer(ILayer layer)
        {
            if (layer == null || layer.IsDestroyed || !this.IsInTree(layer))
            {
                return;
            }

            this.LayerBeingRemoved?.Invoke(this, new LayerEventArgs(layer));

            if (layer is LayerGroup group)
            {
                List<ILayer> children;
                lock (this.treeLock)
                {
                    children = group.Children.ToList();
                }

                // front-most first, so the indices of the ones still to go do not change
                for (var i = children.Count - 1; i >= 0; i--)
                {
                    this.DeleteLayer(children[i]);
                }
            }

            lock (this.treeLock)
            {
                if (!this.IsInTreeUnlocked(layer))
                {
                    return;
                }

                this.SiblingsOf(layer).Remove(layer);
            }

            (layer as LayerBase)?.Destroy();
            this.LayerRemoved?.Invoke(this, new LayerEventArgs(layer));
        }

        public ITileLayerManager GetTileLayerManager(ITileLayer tileLayer)
        {
            return (tileLayer as TileLayer)?.TileLayerManager ?? this.DefaultTileLayerManager;
        }

        internal void OnTileLayerAcquiredChanged(TileLayer tileLayer)
        {
            this.TileLayerAcquiredChanged?.Invoke(this, new TileLayerEventArgs(tileLayer));
        }

        internal void OnTileLayerReset(TileLayer tileLayer)
        {
            this.TileLayerReset?.Invoke(this, new TileLayerEventArgs(tileLayer));
        }

        private static void AddWithDescendants(IEnumerable<ILayer> layers, List<ILayer> result)
        {
            foreach (var layer in layers)
            {
                result.Add(layer);
                if (layer is LayerGroup group)
                {
                    AddWithDescendants(group.Children, result);
                }
            }
        }

        private static List<ILayer> ChildrenOf(ILayerGroup group)
        {
            return (group as LayerGroup)?.Children;
        }

        private static bool Contains(ILayerGroup group, ILayer layer)
        {
            return layer != null && group is LayerGroup layerGroup
                && layerGroup.Children.Any(child => child == layer || (child is ILayerGroup childGroup && Contains(childGroup, layer)));
        }

        private void Insert(LayerBase layer, ILayerGroup parent, int? index)
        {
            lock (this.treeLock)
            {
                if (this.IsInTreeUnlocked(layer))
                {
                    throw new InvalidOperationException($"{layer} is already in the layer tree.");
                }

                var siblings = parent == null ? this.rootLayers : ChildrenOf(parent);
                if (siblings == null || (parent != null && !this.IsInTreeUnlocked(parent)))
                {
                    throw new InvalidOperationException($"{parent} is not a group of this layer tree.");
                }

                siblings.Insert(index.HasValue ? Math.Max(0, Math.Min(index.Value, siblings.Count)) : siblings.Count, layer);
                layer.Owner = this;
            }
        }

        private bool IsInTree(ILayer layer)
        {
            lock (this.treeLock)
            {
                return this.IsInTreeUnlocked(layer);
            }
        }

        private bool IsInTreeUnlocked(ILayer layer)
        {
            return this.rootLayers.Contains(layer) || this.FindParentUnlocked(layer.Guid, out _) != null;
        }

        private List<ILayer> SiblingsOf(ILayer layer)
        {
            if (this.rootLayers.Contains(layer))
            {
                return this.rootLayers;
            }

            var parent = this.FindParentUnlocked(layer.Guid, out _);
            if (parent == null)
            {
                throw new InvalidOperationException($"{layer} is not in the layer tree.");
            }

            return ChildrenOf(parent);
        }

        private ILayerGroup FindParentUnlocked(Guid layerGuid, out ILayer layer)
        {
            return FindParentIn(this.rootLayers, null, layerGuid, out layer);
        }

        private static ILayerGroup FindParentIn(IEnumerable<ILayer> layers, ILayerGroup parent, Guid layerGuid, out ILayer found)
        {
            foreach (var layer in layers)
            {
                if (layer.Guid == layerGuid)
                {
                    found = layer;
                    return parent;
                }

                if (layer is LayerGroup group)
                {
                    var result = FindParentIn(group.Children, group, layerGuid, out found);
                    if (found != null)
                    {
                        return result;
                    }
                }
            }

            found = null;
            return null;
        }
    }
}
