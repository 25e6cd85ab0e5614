// Stand-in for the host's job (Maps.Common.PerseusBase): a unit of work that a job director queues and a job engine runs.
using System;

namespace Maps.Common.PerseusBase
{
    public interface IJob
    {
        Guid Guid { get; }

        string DisplayName { get; }

        Guid PluginGuid { get; }

        bool UsesMicroscope { get; }

        bool CanBeStarted { get; set; }

        bool IsScheduled { get; set; }

        JobState JobState { get; set; }

        double Progress { get; set; }
    }
}
