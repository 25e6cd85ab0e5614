// Stand-in for the host's acquisition job (Maps.Common.PerseusBase): a job that acquires tile layers.
using System;

namespace Maps.Common.PerseusBase
{
    public interface IAcquisitionJob : IJob
    {
        /// <summary>Tells whether the job acquires the layer with the given guid.</summary>
        bool Contains(Guid layerGuid);
    }
}
