// Stand-in for the host's job engine (Maps.Common.PerseusBase): runs the jobs it can serve and reports through its events.
using System;

namespace Maps.Common.PerseusBase
{
    public interface IJobEngine : IDisposable
    {
        Guid EngineGuid { get; }

        bool UsesMicroscope { get; }

        IJob CurrentJob { get; }

        bool CanStart { get; }

        bool SupportsStop { get; }

        JobState State { get; }

        double Progress { get; }

        string CurrentActivityDescription { get; }

        event EventHandler CanStartChanged;

        event EventHandler StateChanged;

        event EventHandler ProgressChanged;

        event EventHandler Stopped;

        event EventHandler Completed;

        event EventHandler CurrentActivityDescriptionChanged;

        event EventHandler<WarningEventArgs> Warning;

        event EventHandler<JobErrorEventArgs> Error;

        bool CanServeJob(IJob job);

        bool CheckPrerequisites(IJob job, out Tuple<string, Func<bool>> tupleCallback);

        void Start(IJob job);

        void Stop();
    }
}
