// Stand-in for the host's tile layer copy parameters (Maps.Plugins.Interfaces.Services): where a copied tile layer goes.
using System;
using Maps.Plugins.Interfaces;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Interfaces.Services
{
    public class TileCopyParameters
    {
        public TileCopyParameters(string name, ILayerGroup targetGroup, Position origin, Guid pluginGuid, AcquisitionParameterCopyOptions copyOptions)
        {
            this.Name = name;
            this.TargetGroup = targetGroup;
            this.Origin = origin;
            this.PluginGuid = pluginGuid;
        }

        /// <summary>The copy's name; empty keeps the original's.</summary>
        public string Name { get; }

        public ILayerGroup TargetGroup { get; }

        public Position Origin { get; }

        public Guid PluginGuid { get; }
    }
}
