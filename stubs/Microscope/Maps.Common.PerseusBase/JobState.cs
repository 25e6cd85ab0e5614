// Stand-in for the host's job state (Maps.Common.PerseusBase): the states of a job, a job engine and a job director.
// A director is Idle when it holds no scheduled job, Loaded when it holds scheduled jobs (waiting or done) and runs
// none, Running while it runs one.
namespace Maps.Common.PerseusBase
{
    public enum JobState
    {
        Idle,
        Loaded,
        Initializing,
        Running,
        Completed
    }
}
