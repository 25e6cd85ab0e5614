// Stand-in for the host's layer data identifiers (Maps.Plugins.Services.Identifiers): which plug-in's data of which
// kind a layer data cache entry is.
using System;

namespace Maps.Plugins.Services.Identifiers
{
    public struct LayerDataIdentifier : IEquatable<LayerDataIdentifier>
    {
        public LayerDataIdentifier(Guid pluginGuid, Type dataType)
        {
            this.PluginGuid = pluginGuid;
            this.DataType = dataType;
        }

        public Guid PluginGuid { get; }

        public Type DataType { get; }

        public bool Equals(LayerDataIdentifier other)
        {
            return this.PluginGuid == other.PluginGuid && this.DataType == other.DataType;
        }

        public override bool Equals(object obj)
        {
            return obj is LayerDataIdentifier other && this.Equals(other);
        }

        public override int GetHashCode()
        {
            return this.PluginGuid.GetHashCode() ^ (this.DataType?.GetHashCode() ?? 0);
        }
    }
}
