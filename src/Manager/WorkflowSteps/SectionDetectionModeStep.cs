/*
 * Tracks whether sections are found automatically or by hand, and keeps two change-notifying flags
 * in step with the mode stored on the shared workflow. ChangeOption writes a new mode to the
 * workflow and sets the matching flag. DetermineStepState runs the base logic and then copies the
 * workflow's current mode back into the flags.
 */
using System;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public class SectionDetectionModeStep : ArrayTomoWorkflowStep
    {
        public bool IsAutoMode
        {
            get => isAutoMode;
            set { isAutoMode = value;TriggerChange(IsAutoModeChanged); }
        }
        private bool isAutoMode = false;
        public event EventHandler IsAutoModeChanged;

        public bool IsManualMode
        {
            get => isManualMode;
            set { isManualMode = value; TriggerChange(IsManualModeChanged); }
        }
        private bool isManualMode = false;
        public event EventHandler IsManualModeChanged;

        /// <summary>
        /// The step counts as completed from the start because a mode is always selected, with Auto
        /// as the default.
        /// </summary>
        public SectionDetectionModeStep(IArrayTomoWorkflow workflow) : base("Section Detection Mode", workflow)
        {
            IsCompleted = true;
            IsAutoMode = true;
        }

        /// <summary>
        /// Re-reading the mode here lets the flags pick up a mode that was changed on the workflow
        /// elsewhere since the step was last shown.
        /// </summary>
        public override void DetermineStepState()
        {
            base.DetermineStepState();
            DetermineDefaultStateBasedOnWorkflow();
        }

        /// <summary>
        /// The cast throws for a null option or a value of another type, and the catch reports that
        /// as an error. If the mode is already set, nothing changes and no flag events fire. A mode
        /// other than Auto or Manual is written to the workflow but leaves both flags as they were.
        /// </summary>
        public void ChangeOption(object option)
        {
            try
            {
                SectionDetectionMode optionType = (SectionDetectionMode)option;

                if (this.workflow.SectionDetectionMode != optionType)
                {
                    this.workflow.SectionDetectionMode = optionType;

                    switch (optionType)
                    {
                        case SectionDetectionMode.Auto:
                            IsAutoMode = true;
                            IsManualMode = false;
                            break;
                        case SectionDetectionMode.Manual:
                            IsManualMode = true;
                            IsAutoMode = false;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                this.ReportAndShowError("Error occurred trying to change workflow mode.", e);
            }
        }

        /// <summary>
        /// Modes other than Auto or Manual leave both flags unchanged.
        /// </summary>
        private void DetermineDefaultStateBasedOnWorkflow()
        {
            switch (this.workflow.SectionDetectionMode)
            {
                case SectionDetectionMode.Auto:
                    IsManualMode = false;
                    IsAutoMode = true;
                    break;
                case SectionDetectionMode.Manual:
                    IsAutoMode = false;
                    IsManualMode = true;
                    break;
            }
        }
    }
}
