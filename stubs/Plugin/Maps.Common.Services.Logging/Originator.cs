// Stand-in for the host's log-entry originator (Maps.Common.Services.Logging): who caused an entry.
namespace Maps.Common.Services.Logging
{
    /// <summary>Who caused a log entry.</summary>
    public enum Originator
    {
        /// <summary>The software on its own (not a user action).</summary>
        Automatic,

        /// <summary>The Array Tomography plug-in.</summary>
        ArrayTomo
    }
}
