/*
 * Declares the contract for working with section annotation layers and the viewer. It covers the
 * section colors, locking and unlocking a section, the current section and sample array groups,
 * finding a section by one of its tile layers, and moving or centering the view on sections.
 */
using System.Collections.Generic;
using Rendario.Applications.Perseus.Base.Types;
using Maps.Plugins.Interfaces;
using System.Drawing;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces
{
    public interface IArrayTomoLayerHelper
    {
        Color DefaultSectionColor { get; }
        Color SuccessStateSectionColor { get; }

        void UnlockSection(IAnnotationLayer section);
        void LockSection(IAnnotationLayer section);
        void SetLayerSelectionState(bool state);
        ILayerGroup CurrentSectionGroup { get; }
        ILayerGroup CurrentSampleArrayGroup { get; }
        IEnumerable<IAnnotationLayer> GetAllSections();
        IAnnotationLayer FindSectionThatHasTileLayer(ITileLayer tilelayer);
        void MoveViewToSection(IAnnotationLayer currentSection, IAnnotationLayer targetSection, bool animate);
        void MoveViewToProjectedSection(IAnnotationLayer firstSection, IAnnotationLayer secondSection);
        void CenterViewOnSection(IAnnotationLayer targetSection);
        FovRectangle GetTransformedSectionRegion(IAnnotationLayer section);
        /// <summary>
        /// Variant of GetTransformedSectionRegion whose name marks the current stage R as left out
        /// of the transformation.
        /// </summary>
        FovRectangle GetTransformedSectionRegionIgnoringCurrentStageR(IAnnotationLayer section);
        Position GetTransformedSectionOrigin(IAnnotationLayer section);
    }
}
