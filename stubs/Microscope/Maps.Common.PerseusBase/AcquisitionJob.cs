// Stand-in for the host's acquisition job of one tile layer (Maps.Common.PerseusBase): what the stand-in
// AcquisitionRequestService keeps per tile layer in the AcquisitionJobDirector. Running it acquires the layer's tiles.
using System;
using Maps.Plugins.Data.Job;

namespace Maps.Common.PerseusBase
{
    public class AcquisitionJob : JobBase, ISingleAcquisitionJob
    {
        private readonly Action<Guid> acquire;
        private readonly string displayName;

        /// <param name="tileLayerGuid">The tile layer the job acquires.</param>
        /// <param name="displayName">The job's name, e.g. the tile layer's name.</param>
        /// <param name="acquire">What acquiring the tile layer does (the request service marks its tiles acquired).</param>
        public AcquisitionJob(Guid tileLayerGuid, string displayName, Action<Guid> acquire)
        {
            this.TileLayerGuid = tileLayerGuid;
            this.displayName = displayName;
            this.acquire = acquire;
            this.UsesMicroscope = true;
            this.CanBeStarted = true;
            this.IsScheduled = false;
            this.JobState = JobState.Idle;
        }

        public Guid TileLayerGuid { get; }

        public override string DisplayName
        {
            get { return "Acquire " + this.displayName; }
        }

        public bool Contains(Guid layerGuid)
        {
            return this.TileLayerGuid == layerGuid;
        }

        /// <summary>Acquires the tile layer; called by the director when it runs the job.</summary>
        public void Run()
        {
            this.acquire?.Invoke(this.TileLayerGuid);
        }
    }
}
