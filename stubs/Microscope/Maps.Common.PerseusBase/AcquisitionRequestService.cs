// Stand-in for the host's acquisition request service (Maps.Common.PerseusBase). As in the host, every tile layer of the
// layer tree has an acquisition job in the acquisition job director: one is made (unscheduled) when a tile layer is added,
// and let go when it is removed. RequestQueue schedules the layers' jobs, RequestDequeue unschedules them, and
// RequestAcquisition schedules them and runs them at once. Running a job acquires its tile layer: every tile is marked
// acquired (TileLayer.MarkAllTilesAcquired, or the action given), and the director raises the job events.
using System;
using System.Collections.Generic;
using System.Linq;
using Maps.Plugins.DataTypes.Layers.MicroscopeImageLayer;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Common.PerseusBase
{
    public class AcquisitionRequestService : IAcquisitionRequestService
    {
        private readonly ILayersManagerService layersManagerService;
        private readonly AcquisitionJobDirector jobDirector;
        private readonly Action<ITileLayer> acquireTiles;

        /// <param name="layersManagerService">The layer tree whose tile layers get jobs.</param>
        /// <param name="jobDirector">The director that keeps and runs the jobs.</param>
        /// <param name="acquireTiles">What acquiring a tile layer does; by default TileLayer.MarkAllTilesAcquired.</param>
        public AcquisitionRequestService(ILayersManagerService layersManagerService, AcquisitionJobDirector jobDirector,
            Action<ITileLayer> acquireTiles = null)
        {
            this.layersManagerService = layersManagerService ?? throw new ArgumentNullException(nameof(layersManagerService));
            this.jobDirector = jobDirector ?? throw new ArgumentNullException(nameof(jobDirector));
            this.acquireTiles = acquireTiles ?? MarkAllTilesAcquired;

            foreach (var tileLayer in layersManagerService.GetAllLayers().OfType<ITileLayer>())
            {
                this.GetOrCreateJob(tileLayer);
            }

            layersManagerService.LayerAdded += this.LayersManagerService_LayerAdded;
            layersManagerService.LayerRemoved += this.LayersManagerService_LayerRemoved;
            layersManagerService.TileLayerReset += this.LayersManagerService_TileLayerReset;
        }

        public void RequestAcquisition(IEnumerable<Guid> tileLayerGuids)
        {
            var jobs = this.GetJobs(tileLayerGuids).Where(j => j.CanBeStarted).ToList();
            foreach (var job in jobs)
            {
                this.jobDirector.QueueJob(job);
            }

            this.jobDirector.RunJobs(jobs);
        }

        public void RequestQueue(IEnumerable<Guid> tileLayerGuids)
        {
            foreach (var job in this.GetJobs(tileLayerGuids))
            {
                this.jobDirector.QueueJob(job);
            }
        }

        public void RequestDequeue(IEnumerable<Guid> tileLayerGuids)
        {
            this.jobDirector.DequeueJobs(this.GetJobs(tileLayerGuids).Cast<IJob>());
        }

        private static void MarkAllTilesAcquired(ITileLayer tileLayer)
        {
            if (!(tileLayer is TileLayer layer))
            {
                throw new InvalidOperationException("Cannot acquire the tile layer " + tileLayer.DisplayName + ": not a stand-in TileLayer.");
            }

            layer.MarkAllTilesAcquired();
        }

        /// <summary>The jobs of the tile layers with the guids (made when missing); guids of other layers are skipped.</summary>
        private List<AcquisitionJob> GetJobs(IEnumerable<Guid> tileLayerGuids)
        {
            var jobs = new List<AcquisitionJob>();
            foreach (var guid in tileLayerGuids)
            {
                if (this.layersManagerService.FindLayer(guid) is ITileLayer tileLayer)
                {
                    jobs.Add(this.GetOrCreateJob(tileLayer));
                }
            }

            return jobs;
        }

        /// <summary>The tile layer's job (made when missing); a job that has run can be started again once the layer has
        /// tiles to acquire again (it was reset).</summary>
        private AcquisitionJob GetOrCreateJob(ITileLayer tileLayer)
        {
            var job = this.jobDirector.FindJob<AcquisitionJob>(j => j.TileLayerGuid == tileLayer.Guid);
            if (job == null)
            {
                job = new AcquisitionJob(tileLayer.Guid, tileLayer.DisplayName, this.Acquire);
                this.jobDirector.AddJob(job);
            }
            else if (!job.CanBeStarted && job.JobState == JobState.Completed && !tileLayer.AllTilesAreAcquired)
            {
                job.JobState = JobState.Idle;
                job.Progress = 0.0;
                job.CanBeStarted = true;
            }

            return job;
        }

        private void Acquire(Guid tileLayerGuid)
        {
            if (!(this.layersManagerService.FindLayer(tileLayerGuid) is ITileLayer tileLayer))
            {
                throw new InvalidOperationException("The tile layer " + tileLayerGuid + " is no longer in the layer tree.");
            }

            this.acquireTiles(tileLayer);
        }

        private void LayersManagerService_LayerAdded(object sender, LayerEventArgs e)
        {
            if (e.Layer is ITileLayer tileLayer)
            {
                this.GetOrCreateJob(tileLayer);
            }
        }

        private void LayersManagerService_LayerRemoved(object sender, LayerEventArgs e)
        {
            // The removed layer may be a group: let go of every job whose tile layer has left the tree.
            foreach (var job in this.jobDirector.QueuedJobs.OfType<AcquisitionJob>().ToList())
            {
                if (this.layersManagerService.FindLayer(job.TileLayerGuid) == null)
                {
                    this.jobDirector.RemoveJob(job);
                }
            }
        }

        private void LayersManagerService_TileLayerReset(object sender, TileLayerEventArgs e)
        {
            if (e.TileLayer != null)
            {
                this.GetOrCreateJob(e.TileLayer);
            }
        }
    }
}
