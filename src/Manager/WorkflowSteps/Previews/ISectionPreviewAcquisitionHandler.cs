/*
 * Declares a preview acquisition trigger with Started and Ended events, plus a SomeJobCompleted
 * event that carries JobEventArgs.
 */
using System;
using Maps.Common.PerseusBase;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.Previews
{
    public interface ISectionPreviewAcquisitionHandler
    {
        event EventHandler Started;
        event EventHandler<JobEventArgs> SomeJobCompleted;
        event EventHandler Ended;
        void AcquirePreviews();
    }
}
