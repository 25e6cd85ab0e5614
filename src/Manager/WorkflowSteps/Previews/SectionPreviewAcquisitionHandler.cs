/*
 * Starts acquisition of section previews whose tiles are not all acquired, and relays the job
 * director's lifecycle events as Started, SomeJobCompleted and Ended. AcquirePreviews reads the
 * workflow's section-to-preview lookup and keeps the preview ids whose tile layers still lack
 * tiles. It then finds existing acquisition jobs that contain those ids and dequeues the other
 * queued jobs that are scheduled and startable. Finally it requests acquisition for the ids. Ended
 * can fire more than once per run, because the director's Completed, Error and JobStopped events
 * all raise it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.Previews
{
    public class SectionPreviewAcquisitionHandler : ISectionPreviewAcquisitionHandler
    {
        private readonly IArrayTomoWorkflow workflow;
        private readonly IAcquisitionRequestService acquisitionRequestService;
        private readonly IAcquisitionJobDirector jobDirector;
        private readonly ILayersManagerService layersManagerService;

        public event EventHandler Started;
        public event EventHandler<JobEventArgs> SomeJobCompleted;
        public event EventHandler Ended;

        public SectionPreviewAcquisitionHandler(IArrayTomoWorkflow workflow, IAcquisitionRequestService acquisitionRequestService, IAcquisitionJobDirector jobDirector, ILayersManagerService layersManagerService)
        {
            this.workflow = workflow;
            this.acquisitionRequestService = acquisitionRequestService;
            this.jobDirector = jobDirector;
            this.layersManagerService = layersManagerService;

            // These subscriptions are made once, in the constructor. Error goes to the same
            // handler as Completed, so both surface as Ended.
            jobDirector.Completed += JobDirectorOnCompleted;
            jobDirector.Error += JobDirectorOnCompleted;
            jobDirector.JobCompleted += JobDirectorOnJobCompleted;
            jobDirector.JobStarted += JobDirector_JobStarted;
            jobDirector.JobStopped += JobDirector_JobStopped;
        }

        public void AcquirePreviews()
        {
            // Started is raised before any checks, so listeners see Started even when nothing
            // needs acquiring and Ended follows at once.
            Started?.Invoke(this, EventArgs.Empty);

            List<Guid> ids = new List<Guid>();
            List<Guid> jobs = new List<Guid>();

            Dictionary<Maps.Plugins.Interfaces.IAnnotationLayer, Guid> sectionPreviewLut = this.workflow.GetSectionPreviewLUT();
            // A preview whose layer isn't found or isn't an ITileLayer is skipped, as is one whose
            // tiles are all acquired.
            foreach (Guid previewId in sectionPreviewLut.Values)
            {
                ITileLayer previewLayer = this.layersManagerService.FindLayer(previewId) as ITileLayer;
                if (previewLayer != null)
                {
                    if (!previewLayer.AllTilesAreAcquired)
                    {
                        ids.Add(previewId);
                    }
                }
            }

            foreach (Guid previewGuid in ids)
            {
                // Guids of jobs that already cover a pending preview are collected so that the
                // sweep below leaves those jobs queued.
                IAcquisitionJob acquisitionJob = this.jobDirector.FindJob<IAcquisitionJob>(job => job.Contains(previewGuid));
                if (acquisitionJob != null)
                {
                    jobs.Add(acquisitionJob.Guid);
                }
            }

            // first sweep queued jobs that do not acquire these previews out of the queue.
            if (this.jobDirector.QueuedJobs != null && this.jobDirector.QueuedJobs.Count > 0)
            {
                // Only queued jobs that are scheduled and can be started are removed; ToList
                // builds the selection before DequeueJobs changes the queue.
                var queuedOther = this.jobDirector.QueuedJobs.Where(j => !jobs.Contains(j.Guid) && j.IsScheduled && j.CanBeStarted).ToList();
                this.jobDirector.DequeueJobs(queuedOther);
            }


            // The sweep above runs even when no preview is pending. In that case no acquisition is
            // requested, so Ended is raised here.
            if (ids.Count == 0)
            {
                Ended?.Invoke(this, EventArgs.Empty);
                return;
            }

            // get the preview job created!
            this.acquisitionRequestService.RequestAcquisition(ids);

        }

        private void JobDirector_JobStarted(object sender, JobEventArgs e)
        {
            // The director's JobEventArgs is passed on as the EventArgs of Started; the same
            // happens for Ended below.
            Started?.Invoke(this, e );
        }

        private void JobDirector_JobStopped(object sender, JobEventArgs e)
        {
            Ended?.Invoke(this, e);
        }

        private void JobDirectorOnJobCompleted(object sender, JobEventArgs e)
        {
            SomeJobCompleted?.Invoke(this, e);
        }

        private void JobDirectorOnCompleted(object sender, EventArgs e)
        {
            Ended?.Invoke(this, e);
        }
    }
}
