using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Workflow;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager
{
    /// <summary>
    /// Interface for Array Tomograpgy workflow.
    /// 
    /// NOTE: This interface is no longer an overview workflow interface, it is now an ATLayerGroup interface, but it is referenced in the process of 
    /// migrating the overview workflow over to the EMStateMachine framework. 
    /// </summary>
    public interface IArrayTomoWorkflow : IWorkflow
    {
        /// <summary>
        /// Gets a value indicating whether the workflow is currently running.
        /// </summary>
        bool WorkflowRunning
        {
            get;
        }

        /// <summary>
        /// Event that triggers once the workflow is stopped.
        /// </summary>
        event EventHandler WorkflowClosed;

        /// <summary>
        /// Gets or sets the value that determines if the workflow is to be scanned based on automatic SNR detection
        /// or by matching against a selected pattern.
        /// </summary>
        SectionDetectionMode SectionDetectionMode { get; set; }

        /// <summary>
        /// Gets or sets a list of the search image data objects that were used during the WCA scan
        /// to determine where sections are located.
        /// </summary>
        List<SearchImageData> SelectedSearchImages { get; set; }

        /// <summary>
        /// Gets or sets an ATPatternImage sued for MCA searches.
        /// </summary>
        ATPatternImage OverviewPatternImage { get; set; }

        /// <summary>
        /// Gets or sets the list of detected sections.
        /// </summary>
        List<IAnnotationLayer> FoundSections { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the found sections have been ordered.
        /// </summary>
        bool HasOrderedSections { get; set; }

        /// <summary>
        /// Gets the layers that make up the AT data.
        /// </summary>
        ILayerGroup ATLayerGroup { get; }

        /// <summary>
        /// Layer group that contains sections that have been identified in the MCA.
        /// </summary>
        ILayerGroup ATSectionPreviewGroup { get; set; }

        /// <summary>
        /// Layer group that contains the sections after the refinement engine has been processed. 
        /// These sections will have been moved their prefered alignment position to better compensate
        /// for image shifts and sample holder skews.
        /// </summary>
        ILayerGroup ATSectionRefinementPreviewGroup { get; set; }

        /// <summary>
        /// To determine if we are going to skip the refinement process or not.
        /// </summary>
        bool SkipRefinementProcess { get; set; }

        /// <summary>
        /// To notify if SkipRefinementProcess value changed or not.
        /// </summary>
        event EventHandler SkipRefinementProcessChanged;

        /// <summary>
        /// Keyed by the section layer itself, so each section maps to at most one preview Guid in
        /// the table returned by GetSectionPreviewLUT.
        /// </summary>
        void AddSectionPreview(IAnnotationLayer sectionLayer, Guid previewGuid);
        Dictionary<IAnnotationLayer, Guid> GetSectionPreviewLUT();

        void CheckForFoundSections();

        /// <summary>
        /// Asynchronous: the bool result and the effect of the reset are only available once the
        /// returned task completes, so callers should await it before reading the section lists or
        /// preview groups.
        /// </summary>
        Task<bool> ResetAllATData();

        /// <summary>
        /// Counterpart of UnlockAllKnownSections; together they switch every known section between
        /// the locked and the editable permission set.
        /// </summary>
        void LockAllKnownSections();

        void UnlockAllKnownSections();
    }
}
