// Stand-in for the host's acquisition request service (Maps.Common.PerseusBase): asks for tile layers to be acquired now,
// queued for acquisition or taken out of the queue.
using System;
using System.Collections.Generic;

namespace Maps.Common.PerseusBase
{
    public interface IAcquisitionRequestService
    {
        void RequestAcquisition(IEnumerable<Guid> tileLayerGuids);

        void RequestQueue(IEnumerable<Guid> tileLayerGuids);

        void RequestDequeue(IEnumerable<Guid> tileLayerGuids);
    }
}
