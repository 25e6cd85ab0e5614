// Stand-in for the host's workflow step direction (Maps.Plugins.Interfaces.Workflow).
namespace Maps.Plugins.Interfaces.Workflow
{
    /// <summary>The way a workflow moves between steps. src spells it Up/Down and Previous/Next: Previous = Up, Next = Down.</summary>
    public enum WorkflowStepDirection
    {
        /// <summary>Back to an earlier step (or the first step when the workflow starts).</summary>
        Up,
        Previous = Up,

        /// <summary>On to a later step.</summary>
        Down,
        Next = Down,
    }
}
