/*
 * Base class for workflow steps: it tracks whether this step is the workflow's current one by
 * listening to CurrentStepChanged and turns each change into one of three virtual hooks. Becoming
 * current calls OnStepSelected, which runs DetermineStepState; leaving forward calls
 * OnStepCompleted and leaving backward calls OnStepLeft. The completed and locked flags raise
 * change events on every set. While the step is current, a change of the workflow's
 * skip-refinement flag is passed on as NextStepChanged.
 */
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.ServiceLocator;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Interfaces.Workflow;
using System;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow
{
    public class ArrayTomoWorkflowStep : IWorkflowStep
    {
        #region Protected Fields

        protected IArrayTomoWorkflow workflow;
        protected readonly IDialogService dialogService;
        protected readonly IDialogFactoryService dialogFactoryService;
        protected readonly IArrayTomoLayerHelper arrayTomoLayerHelper;
        protected readonly IArrayTomoCleanUpService arrayTomoCleanUpService;
        protected readonly IATLoggingService loggingService;
        private bool isCurrentStep;

        #endregion Protected Fields

        #region Protected Properties

        /// <summary>
        /// The flag alone is not enough: the step counts as current only while the workflow itself
        /// is running.
        /// </summary>
        protected bool IsCurrentStep
        {
            get => isCurrentStep && workflow.WorkflowRunning;
            private set => isCurrentStep = value;
        }

        #endregion Protected Properties

        #region IWorkflowStep Properties

        private bool isCompleted;
        /// <summary>
        /// Every set raises CompletedChanged, even when the value is unchanged; IsLocked behaves
        /// the same way with LockedChanged.
        /// </summary>
        public bool IsCompleted
        {
            get => this.isCompleted;
            set
            {
                this.isCompleted = value;
                TriggerChange(CompletedChanged);
            }
        }
        public event EventHandler CompletedChanged;

        private bool isLocked;
        public bool IsLocked
        {
            get => this.isLocked;
            set
            {
                this.isLocked = value;
                TriggerChange(LockedChanged);
            }
        }
        public event EventHandler LockedChanged;

        public event EventHandler NextStepChanged;

        /// <summary>
        /// Returning false keeps the workflow on this step; the base class allows leaving in either
        /// direction.
        /// </summary>
        public virtual bool RequestLeaveStep(WorkflowStepDirection direction)
        {
            return true;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Takes its dependencies from the ATServices locator and passes them to the full
        /// constructor.
        /// </summary>
        public ArrayTomoWorkflowStep(string name, IArrayTomoWorkflow workflow)
            : this(name, workflow,
                ATServices.GetService<IArrayTomoLayerHelper>(),
                ATServices.GetService<IDialogService>(),
                ATServices.GetService<IDialogFactoryService>(),
                ATServices.GetService<IArrayTomoCleanUpService>(),
                ATServices.GetService<IATLoggingService>())
        {
        }

        public ArrayTomoWorkflowStep(
            string name,
            IArrayTomoWorkflow workflow,
            IArrayTomoLayerHelper arrayTomoLayerHelper,
            IDialogService dialogService,
            IDialogFactoryService dialogFactoryService,
            IArrayTomoCleanUpService arrayTomoCleanUpService,
            IATLoggingService loggingService)
        {
            Name = name;

            this.workflow = workflow;
            // The step subscribes to the workflow it is given, so it only reacts to step changes
            // of that workflow.
            this.workflow.CurrentStepChanged += Workflow_CurrentStepChanged;
            this.arrayTomoLayerHelper = arrayTomoLayerHelper;
            this.dialogService = dialogService;
            this.dialogFactoryService = dialogFactoryService;
            this.arrayTomoCleanUpService = arrayTomoCleanUpService;
            this.loggingService = loggingService;
            workflow.SkipRefinementProcessChanged += Workflow_SkipRefinementProcessChanged;
        }

        private void Workflow_SkipRefinementProcessChanged(object sender, EventArgs e)
        {
            if (IsCurrentStep)
            {
                NextStepChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public virtual void DetermineStepState()
        {
        }

        private void Workflow_CurrentStepChanged(object sender, StepChangedEventArgs eventArgs)
        {
            // Example: when the workflow moves forward from step 1 to step 2, step 2 marks itself
            // current and calls OnStepSelected; step 1, still flagged current, sees direction Down
            // and calls OnStepCompleted; every other step only clears its flag.
            if (this.workflow.CurrentStep == this)
            {
                IsCurrentStep = true;
                OnStepSelected();
                return;
            }

            if (IsCurrentStep)
            {
                if (eventArgs.Direction == WorkflowStepDirection.Down)
                {
                    OnStepCompleted();
                }
                else
                {
                    OnStepLeft();
                }
            }

            IsCurrentStep = false;
        }
        #endregion IWorkflowStep Properties

        #region Protected Methods

        protected virtual void OnStepCompleted()
        {
        }

        protected virtual void OnStepLeft()
        {
        }

        protected virtual void OnStepSelected()
        {
            // Checks again so that step state is only determined while the workflow is running.
            if (IsCurrentStep)
            {
                DetermineStepState();
            }
        }

        protected void TriggerChange(EventHandler handler)
        {
            handler?.Invoke(this, new EventArgs());
        }

        #endregion Protected Methods
        public virtual bool SkipStep => false;

        public virtual void EndStep()
        {
        }

        /// <summary>
        /// Logs the error and then shows the error dialog, passing true as its third argument.
        /// </summary>
        protected void ReportAndShowError(string message, Exception ex)
        {
            this.loggingService.Error(message, ex);
            this.dialogService.ShowUnexpectedError(message, ex, true);
        }
    }
}
