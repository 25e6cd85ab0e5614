/*
 * Detection mode that the workflow state service saves and reads for each sample group.
 */
namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow
{
    public enum SectionDetectionMode
    {
        Auto,
        Manual
    }
}
