// Stand-in for the host's layer group implementation (Maps.Plugins.DataTypes.Layers): a node of the in-memory layer
// tree holding child layers; only the layer tree changes its children.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Maps.Plugins.Interfaces;

namespace Maps.Plugins.DataTypes.Layers
{
    public class LayerGroup : LayerBase, ILayerGroup
    {
        private bool isExpanded;

        public LayerGroup(string displayName)
            : base(displayName)
        {
            this.Children = new List<ILayer>();
            this.Layers = new ReadOnlyCollection<ILayer>(this.Children);
        }

        /// <summary>The children, back-most first (read-only: the layer tree adds, moves and removes them).</summary>
        public IList<ILayer> Layers { get; }

        public bool IsExpanded
        {
            get => this.isExpanded;
            set => this.Set(ref this.isExpanded, value, nameof(this.IsExpanded));
        }

        internal List<ILayer> Children { get; }
    }
}
