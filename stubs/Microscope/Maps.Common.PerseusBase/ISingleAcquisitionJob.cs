// Stand-in for the host's single acquisition job (Maps.Common.PerseusBase): an acquisition job for one tile layer.
using System;

namespace Maps.Common.PerseusBase
{
    public interface ISingleAcquisitionJob : IAcquisitionJob
    {
        Guid TileLayerGuid { get; }
    }
}
