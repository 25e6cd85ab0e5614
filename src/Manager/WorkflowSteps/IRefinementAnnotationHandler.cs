/*
 * Declares the refinement states of a section and a handler that shows and edits refinement
 * results in the viewer. The factory makes one handler for each original section annotation layer.
 * A handler builds full-section and cutout results from rectangle positions, shows or hides each
 * of them, and applies or destroys its work. It raises CutoutMoved with a physical offset and
 * SelectedByUser.
 */
using System;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    /// <summary>
    /// Failure is split into two values, one for the full section and one for the cutout.
    /// </summary>
    public enum RefinementState
    {
        UnRefined,
        ManuallyAdjusting,
        Refined,
        FailedOnFull,
        FailedOnCutout,
        MarkedForDeletion
    }
    
    public interface IRefinementAnnotationHandler
    {
        Guid SectionId { get; }
        string SectionName { get; }
        event EventHandler<PhysicalOffset> CutoutMoved;
        event EventHandler SelectedByUser;
        IRectanglePosition GetOriginalSectionPlacement();
        void CreateFullSectionResult(IRectanglePosition rectanglePosition);
        void CreateCutoutResult(IRectanglePosition rectanglePosition);
        void ShowFullSectionResult();
        void HideFullSectionResult();
        void ShowCutoutResult();
        void HideCutoutResult();
        void EnableCutoutEditing();
        void StopEdit();
        void UpdateState(RefinementState newState);
        void Destroy();
        Angle SectionStageRotation { get; }
        void ApplyRefinement();
    }

    public interface IRefinementAnnotationHandlerFactory
    {
        IRefinementAnnotationHandler Create(IAnnotationLayer originalSection);
    }
}
