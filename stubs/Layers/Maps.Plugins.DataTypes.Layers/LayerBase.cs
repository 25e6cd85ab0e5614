// Stand-in for the host's layer implementation (Maps.Plugins.DataTypes.Layers): what every layer of the in-memory
// layer tree has (guid, name, permissions, visibility, selection, destruction).
using System;
using System.ComponentModel;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Services.Layers;

namespace Maps.Plugins.DataTypes.Layers
{
    public abstract class LayerBase : ILayer
    {
        private string displayName;
        private LayerPermission permissions;
        private bool visible = true;
        private bool isSelected;

        protected LayerBase(string displayName)
        {
            this.Guid = Guid.NewGuid();
            this.displayName = displayName;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler Destroyed;

        public Guid Guid { get; }

        public string DisplayName
        {
            get => this.displayName;
            set => this.Set(ref this.displayName, value, nameof(this.DisplayName));
        }

        public Guid PluginGuid { get; set; }

        public LayerPermission Permissions
        {
            get => this.permissions;
            set => this.Set(ref this.permissions, value, nameof(this.Permissions));
        }

        public bool Visible
        {
            get => this.visible;
            set => this.Set(ref this.visible, value, nameof(this.Visible));
        }

        /// <summary>Set by the selection service.</summary>
        public bool IsSelected
        {
            get => this.isSelected;
            internal set => this.Set(ref this.isSelected, value, nameof(this.IsSelected));
        }

        public bool HiddenInTreeview { get; set; }

        public bool IsDestroyed { get; private set; }

        /// <summary>The layer tree the layer is in (null before it is added and after it is deleted).</summary>
        internal LayersManagerService Owner { get; set; }

        /// <summary>Marks the layer deleted and raises Destroyed (the layer tree calls it).</summary>
        internal void Destroy()
        {
            if (this.IsDestroyed)
            {
                return;
            }

            this.IsDestroyed = true;
            this.Owner = null;
            this.Destroyed?.Invoke(this, EventArgs.Empty);
        }

        public override string ToString()
        {
            return $"{this.GetType().Name} '{this.DisplayName}'";
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool Set<T>(ref T field, T value, string propertyName)
        {
            if (Equals(field, value))
            {
                return false;
            }

            field = value;
            this.OnPropertyChanged(propertyName);
            return true;
        }
    }
}
