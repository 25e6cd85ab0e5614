/*
 * Declares storage and lookup of workflow state for each sample, keyed by the sample's layer
 * group. It holds pattern image data, whether the section order is complete, the
 * section-to-preview links, the preview and refinement preview groups, and the section detection
 * mode. GetWorkflowStateData reads the saved state back as one object. Refinement image files and
 * their pixel size are instead kept per section annotation layer.
 */
using System;
using System.Collections.Generic;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces
{
    public interface IArrayTomoWorkflowStateService
    {
        void SavePatternImageDataForSample(ILayerGroup sampleGroup, ATPatternImage patternImage);
        void SaveSectionOrderStatus(ILayerGroup sampleGroup, bool orderComplete);
        void SaveSectionPreviewLinking(ILayerGroup sampleGroup, Dictionary<IAnnotationLayer, Guid> mapping);
        void SaveSectionPreviewLayergroup(ILayerGroup sampleGroup, ILayerGroup sectionPreviewGroup);
        void SaveSectionRefinementPreviewLayergroup(ILayerGroup sampleGroup, ILayerGroup sectionRefinementPreviewGroup);
        void SaveSectionDetectionMode(ILayerGroup sampleGroup, SectionDetectionMode mode);
        SectionDetectionMode GetSectionDetectionMode(ILayerGroup sampleGroup);
        WorkflowStateData GetWorkflowStateData(ILayerGroup sampleGroup);
        void SetRefinementImageFile(IAnnotationLayer section, string imageFile, Length pixelSize);
        Tuple<string, Length> GetRefinementImageFileName(IAnnotationLayer section);
    }
}
