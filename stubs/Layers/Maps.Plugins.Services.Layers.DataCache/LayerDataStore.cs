// Stand-in for where the host keeps plug-in data with its layers (Maps.Plugins.Services.Layers.DataCache): the data
// belongs to the layer object, keyed by plug-in and data kind, and goes away with it.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Services.Identifiers;

namespace Maps.Plugins.Services.Layers.DataCache
{
    internal static class LayerDataStore
    {
        private static readonly ConditionalWeakTable<ILayer, Dictionary<LayerDataIdentifier, object>> Store =
            new ConditionalWeakTable<ILayer, Dictionary<LayerDataIdentifier, object>>();

        public static object Get(ILayer layer, LayerDataIdentifier identifier)
        {
            if (Store.TryGetValue(layer, out var data))
            {
                lock (data)
                {
                    return data.TryGetValue(identifier, out var value) ? value : null;
                }
            }

            return null;
        }

        public static object GetOrCreate(ILayer layer, LayerDataIdentifier identifier, System.Func<object> create)
        {
            var data = Store.GetValue(layer, l => new Dictionary<LayerDataIdentifier, object>());
            lock (data)
            {
                if (!data.TryGetValue(identifier, out var value))
                {
                    value = create();
                    data.Add(identifier, value);
                }

                return value;
            }
        }

        public static void Remove(ILayer layer, LayerDataIdentifier identifier)
        {
            if (Store.TryGetValue(layer, out var data))
            {
                lock (data)
                {
                    data.Remove(identifier);
                }
            }
        }
    }
}
