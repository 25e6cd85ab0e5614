// Stand-in for the host's workflow (Maps.Plugins.Interfaces.Workflow): a list of steps the host walks the user through.
using System;
using System.Collections.Generic;

namespace Maps.Plugins.Interfaces.Workflow
{
    /// <summary>A workflow a plug-in offers; the host starts it, moves it between steps and ends it.</summary>
    public interface IWorkflow
    {
        Guid Id { get; }

        Guid PluginGuid { get; }

        /// <summary>Resource key of the workflow's name.</summary>
        string NameUid { get; }

        /// <summary>Resource key of the workflow's description.</summary>
        string DescriptionUid { get; }

        bool CanStartWorkflow { get; }

        string CantStartWorkflowReason { get; }

        IEnumerable<IWorkflowStep> Steps { get; }

        IWorkflowStep CurrentStep { get; }

        event EventHandler<StepChangedEventArgs> CurrentStepChanged;

        event EventHandler WorkflowFinished;

        void StartWorkflow();

        /// <summary>Ends the workflow; interupt is true when the user stops it before the end.</summary>
        void EndWorkflow(bool interupt);

        void MoveNext();

        bool NextStepAvailable();

        void MovePrevious();

        bool PreviousStepAvailable();
    }
}
