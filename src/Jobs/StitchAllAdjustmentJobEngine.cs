/*
 * Runs a StitchAllAdjustmentJob on a thread-pool thread. The engine reads every .tif file in the
 * job's results folder, takes the largest width and the largest height found, and passes each
 * image whose size differs to IOpenCV.BloatImage at that target size. Start checks the job type,
 * resets progress and state, then queues StartInternal. The State, Progress and
 * CurrentActivityDescription setters raise their events only on a real change, and the first two
 * also write through to the job. Stop cancels through the CancellationTokenSource that
 * StartInternal stores and later clears, and the checks between files turn that cancellation into
 * Stopped rather than Error.
 */
using System;
using System.IO;
using System.Threading;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Maps.Common.PerseusBase;
using Maps.Common.OpenCV;
using Maps.Plugins.Interfaces;
using OpenCvSharp;
using SystemInterface.IO;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Jobs
{
    public sealed class StitchAllAdjustmentJobEngine : IJobEngine
    {
        private JobState jobState;
        private double progress;
        private string currentActivityDescription;

        private readonly IOpenCV openCV;
        private readonly IDirectory directory;
        private readonly IPath path;
        private readonly IATLoggingService loggingService;

        private CancellationTokenSource cancelTrigger;
        private bool disposed;

        public Guid EngineGuid
        {
            // A new Guid is built from the same constant on every read, so the engine's identity
            // is the same across calls and instances.
            get { return new Guid("{0834B124-C3CD-40CE-AFBD-228CFFDDE035}"); }
        }

        public bool UsesMicroscope { get { return false; } }
        public IJob CurrentJob { get; private set; }

        public bool CanStart { get { return true; } }
        public bool SupportsStop { get { return false; } }

        /// <summary>
        /// This is null while CurrentJob is null or of another type. The State and Progress setters
        /// and OnCompleted dereference it, so they must only run after Start has set CurrentJob.
        /// </summary>
        private StitchAllAdjustmentJob currentStitchAllAdjustmentJob
        {
            get { return CurrentJob as StitchAllAdjustmentJob; }
        }

        public JobState State
        {
            get { return jobState; }
            private set
            {
                // Equal values are ignored, so setting Idle twice raises StateChanged once. A new
                // value is copied to the job before listeners are notified.
                if (value != jobState)
                {
                    jobState = value;
                    currentStitchAllAdjustmentJob.JobState = value;
                    OnStateChanged();
                }
            }
        }

        public double Progress
        {
            get { return progress; }
            private set
            {
                // Changes smaller than Double.Epsilon count as no change. On a fresh engine, the
                // Progress = 0.0 in Start therefore stores nothing and raises nothing, which is
                // why Start also calls OnProgressChanged directly.
                if (Math.Abs(progress - value) > Double.Epsilon)
                {
                    progress = value;
                    currentStitchAllAdjustmentJob.Progress = Progress;
                    OnProgressChanged();
                }
            }
        }

        public string CurrentActivityDescription
        {
            get { return currentActivityDescription; }
            private set
            {
                if (currentActivityDescription != value)
                {
                    currentActivityDescription = value;
                    OnCurrentActivityDescriptionChanged();
                }
            }
        }

        public event EventHandler CanStartChanged;
        public event EventHandler StateChanged;
        public event EventHandler ProgressChanged;
        public event EventHandler Stopped;
        public event EventHandler Completed;
        public event EventHandler CurrentActivityDescriptionChanged;
        public event EventHandler<WarningEventArgs> Warning;
        public event EventHandler<JobErrorEventArgs> Error;

        public StitchAllAdjustmentJobEngine(IOpenCV openCV, IDirectory directory, IPath path, IATLoggingService loggingService)
        {
            this.openCV = openCV;
            this.path = path;
            this.directory = directory;
            this.loggingService = loggingService;
        }

        public bool CanServeJob(IJob job)
        {
            return job is StitchAllAdjustmentJob;
        }

        public bool CheckPrerequisites(IJob job, out Tuple<string, Func<bool>> tupleCallback)
        {
            // A callback is never supplied, and the only prerequisite is that the engine can serve
            // the job.
            tupleCallback = null;
            return CanServeJob(job);
        }

        public void Start(IJob job)
        {
            // The type check comes before CurrentJob is assigned, so a wrong job leaves the
            // engine's current job and state as they were.
            if (!(job is StitchAllAdjustmentJob))
            {
                throw new InvalidOperationException("Incorrect job type given!");
            }

            CurrentJob = job;
            Progress = 0.0;
            OnProgressChanged();
            CurrentActivityDescription = "Initializing...";
            // State is set after CurrentJob because its setter writes through to the job.
            State = JobState.Initializing;
            // Start returns at once, and every later event may be raised on the thread-pool
            // thread.
            ThreadPool.QueueUserWorkItem(o => StartInternal());
        }

        private void OnProgressChanged()
        {
            ProgressChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnStateChanged()
        {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnCurrentActivityDescriptionChanged()
        {
            CurrentActivityDescriptionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnCompleted()
        {
            // The job state is written directly here rather than through State, so the engine
            // stays Idle while the job reads Completed.
            currentStitchAllAdjustmentJob.JobState = JobState.Completed;
            Completed?.Invoke(this, EventArgs.Empty);
        }

        private void OnStopped()
        {
            Stopped?.Invoke(this, EventArgs.Empty);
        }

        private void OnError(Exception ex)
        {
            Error?.Invoke(this, new JobErrorEventArgs(ex));
        }

        private void StartInternal()
        {
            try
            {
                // The new source is stored in the field so Stop can reach it, and the using block
                // disposes it. The finally block below clears the field, because the local name
                // shadows it only inside this block.
                using (var cancelTrigger = this.cancelTrigger = new CancellationTokenSource())
                {
                    State = JobState.Running;
                    // The group's display name is appended to the root; for example, a root R and
                    // a group named A give R\A.
                    var stitchAllResultsDirectory =
                        Path.Combine(currentStitchAllAdjustmentJob.StitchAllResultsDirectory,currentStitchAllAdjustmentJob.TileSetArrayGroup.DisplayName);
                   if (cancelTrigger.IsCancellationRequested)
                   {
                       throw new OperationCanceledException();
                   }

                   this.AdjustStitchAllResults(stitchAllResultsDirectory, cancelTrigger);

                }
                // This runs only when no exception left the using block. The engine returns to
                // Idle before Completed is raised.
                State = JobState.Idle;
                OnCompleted();
            }
            catch (OperationCanceledException )
            {
                // Cancellation is not treated as an error: progress is reset to zero, the engine
                // goes Idle, and Stopped is raised.
                loggingService.Info("Stitch All adjustment job " + currentStitchAllAdjustmentJob.DisplayName + " stopped.");
                Progress = 0;
                State = JobState.Idle;
                OnStopped();
            }
            catch (Exception ex)
            {
                // Any other failure, including a missing results folder, is logged and reported
                // through Error. Completed is not raised in this case.
                loggingService.Error("Error during Stitch All adjustment job", ex);
                State = JobState.Idle;
                OnError(ex);
            }
            finally
            {
                cancelTrigger = null;
            }
        }

        private void AdjustStitchAllResults(string stitchAllResultsDir,
            CancellationTokenSource cancelTrigger)
        {
            // A missing folder is a failure, not an empty result, and it reaches the general catch
            // in StartInternal.
            if (!directory.Exists(stitchAllResultsDir))
            {
                throw new InvalidOperationException(
                    "Unable to adjust stitched results because the stitched results directory does not exist.");
            }

            if (cancelTrigger.IsCancellationRequested)
            {
                throw new OperationCanceledException();
            }

            // The first pass over the folder fixes the target size, and the loop below applies it.
            // Both passes must see the same .tif files for the target to be accurate.
            var maxSize = this.FindMaxDimensionsOfImages(stitchAllResultsDir, cancelTrigger);
            

            foreach (var stitchedImageFilePath in directory.GetFiles(stitchAllResultsDir))
            {
                if (cancelTrigger.IsCancellationRequested)
                {
                    throw new OperationCanceledException();
                }

                // The comparison is ordinal, so .TIF or .tiff files do not match and are skipped
                // by both passes.
                if (path.GetExtension(stitchedImageFilePath) != ".tif")
                {
                    continue;
                }

                var size = this.openCV.GetImageSize(stitchedImageFilePath);
                // Width and height are checked separately because the target can pair one image's
                // width with another image's height. For example, images of 100x300 and 200x150
                // give a 200x300 target, and both images differ from it, so both are bloated.
                if (size.Width != maxSize.Width || size.Height != maxSize.Height)
                {
                    this.openCV.BloatImage(stitchedImageFilePath, maxSize);
                }
            }

        }

        /// <summary>
        /// The width and height maxima are taken independently over the .tif files. If there are no
        /// .tif files, the result is 0x0 and the second pass has nothing to resize.
        /// </summary>
        private OpenCvSharp.Size FindMaxDimensionsOfImages(string stitchAllResultsDir, CancellationTokenSource cancelTrigger)
        {
            var maxWidth = 0;
            var maxHeight = 0;

            foreach (var stitchedImageFilePath in directory.GetFiles(stitchAllResultsDir))
            {
                if (cancelTrigger.IsCancellationRequested)
                {
                    throw new OperationCanceledException();
                }

                if (path.GetExtension(stitchedImageFilePath) != ".tif")
                {
                    continue;
                }

                var size = openCV.GetImageSize(stitchedImageFilePath);
                
                if (size.Width > maxWidth)
                {
                    maxWidth = size.Width;
                }

                if (size.Height > maxHeight)
                {
                    maxHeight = size.Height;
                }
            }

            return new OpenCvSharp.Size(maxWidth, maxHeight);
        }

        public void Stop()
        {
            // Only a Running engine can be stopped, so an engine still Initializing after Start is
            // rejected.
            if (State != JobState.Running)
            {
                throw new InvalidOperationException("Can only stop when running or paused.");
            }

            // Cancellation is cooperative: the worker only sees it at its next check between
            // files, so the image currently being processed finishes first.
            cancelTrigger?.Cancel();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // The disposed flag ensures the source is disposed at most once, however often Dispose
            // is called.
            if (disposing && !disposed)
            {
                disposed = true;
                cancelTrigger?.Dispose();
            }
        }
    }
}
