// Stand-in for the host's general state names (Maps.Common.PerseusBase). The plug-in compares a job director's State
// with GeneralState.Ready in one place and with JobState.Idle in others, meaning the same: Ready is JobState.Idle.
namespace Maps.Common.PerseusBase
{
    public static class GeneralState
    {
        public const JobState Ready = JobState.Idle;
    }
}
