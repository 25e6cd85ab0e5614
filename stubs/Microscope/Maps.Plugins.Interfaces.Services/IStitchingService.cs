// Stand-in for the host's stitching service (Maps.Plugins.Interfaces.Services): stitches acquired tile layers to files.
using System.Collections.Generic;
using Maps.Plugins.Interfaces;

namespace Maps.Plugins.Interfaces.Services
{
    public interface IStitchingService
    {
        bool IsReadyForStitching(ITileLayer tileLayer);

        /// <summary>Queues a stitch job per tile layer, writing into the directory, then one adjustment of all results.</summary>
        void QueueStitchAndAdjustAllJobs(IList<ITileLayer> tileLayers, string targetDirectory);

        void QueueStitchJob(QueueStitchJobParameters parameters);
    }
}
