/*
 * Declares the refinement record for one section. It holds the section layer id, name, current
 * state, final cutout and section placements, the original cutout offset, the result image files
 * and a thumbnail.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public interface ISectionRefinementData
    {
        Guid SectionLayerId { get; }
        string GetFinalLargeImageFile();
        string GetFinalSmallImageFile();
        string Name { get; }
        RefinementState State { get; }
        IRectanglePosition FinalCutoutPlacement { get; }
        IRectanglePosition FinalSectionPlacement { get; }
        PhysicalOffset OriginalCutoutOffset { get; }
        void Initialize(bool hideLayer = true);
        event EventHandler Selected;
        /// <summary>
        /// Takes another record as the reference to align with, and runs asynchronously.
        /// </summary>
        Task AlignTo(ISectionRefinementData sectionToAlignWith);
        void ShowFullSectionResult();
        void HideFullSectionResult();
        void ShowCutoutResult();
        void HideCutoutResult();
        void AdjustPlacement();
        void CancelAdjustment();
        void SaveAdjustment();
        /// <summary>
        /// Pairs with Restore; RefinementState has a MarkedForDeletion value for this case.
        /// </summary>
        void MarkForDeletion();
        void Restore();
        void Destroy();
        Bitmap ResultThumbnail { get; }
        void ApplyRefinement();
        void CleanCachedImages();
    }
}
