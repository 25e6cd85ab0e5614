/*
 * Stores and restores per-sample workflow state on the parameters object the data service keeps
 * for a sample array group: pattern image, section order flag, section-to-preview links, preview
 * group references and detection mode. Layer references are saved as GUIDs and resolved back
 * through the layers manager when the state is read, and any that are no longer found are dropped.
 * The refinement image file and pixel size are kept per section, and the stored path is cleared
 * once the file no longer exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services
{
    public class ArrayTomoWorkflowStateService: IArrayTomoWorkflowStateService
    {
        private readonly IArrayTomoDataService arrayTomoDataService;
        private readonly ILayersManagerService layersManagerService;
        private readonly IATLoggingService loggingService;

        public ArrayTomoWorkflowStateService(IArrayTomoDataService arrayTomoDataService, ILayersManagerService layersManagerService, IATLoggingService loggingService)
        {
            this.arrayTomoDataService = arrayTomoDataService;
            this.layersManagerService = layersManagerService;
            this.loggingService = loggingService;
        }

        public void SavePatternImageDataForSample(ILayerGroup sampleGroup, ATPatternImage patternImage)
        {
            // Each save method logs and returns on a null sample group instead of throwing; the
            // detection-mode methods below have no such check.
            if (sampleGroup == null)
            {
                loggingService.Info("No sample group passed to save the pattern image to.");
                return;
            }

            // Because GetOrCreateParameters is used, saving to a group without parameters creates
            // them first.
            arrayTomoDataService.GetOrCreateParameters(sampleGroup).OverviewPatternImage = patternImage;
        }

        public void SaveSectionOrderStatus(ILayerGroup sampleGroup, bool orderComplete)
        {
            if (sampleGroup == null)
            {
                loggingService.Info("No sample group passed to save the section order state to.");
                return;
            }

            arrayTomoDataService.GetOrCreateParameters(sampleGroup).SectionOrderSet = orderComplete;
        }

        public void SaveSectionPreviewLinking(ILayerGroup sampleGroup, Dictionary<IAnnotationLayer, Guid> mapping)
        {
            if (sampleGroup == null)
            {
                loggingService.Info("No sample group passed to save the section preview linking to.");
                return;
            }

            var parameters = arrayTomoDataService.GetOrCreateParameters(sampleGroup);
            // Keys become section GUIDs, so two distinct section objects sharing one GUID make Add
            // throw ArgumentException.
            var lut = new Dictionary<Guid, Guid>();
            foreach (var kvp in mapping)
            {
                lut.Add(kvp.Key.Guid, kvp.Value);
            }
            // The previous lookup table is replaced as a whole, not merged.
            parameters.SectionPreviewLUT = lut;
        }

        public void SaveSectionPreviewLayergroup(ILayerGroup sampleGroup, ILayerGroup sectionPreviewGroup)
        {
            if (sampleGroup == null)
            {
                loggingService.Info("No sample group passed to save the section preview group id to.");
                return;
            }
            
            var parameters = arrayTomoDataService.GetOrCreateParameters(sampleGroup);
            // A null preview group stores a null GUID, which clears the saved reference.
            parameters.SectionPreviewGroupGuid = sectionPreviewGroup?.Guid;
        }

        public void SaveSectionRefinementPreviewLayergroup(ILayerGroup sampleGroup, ILayerGroup sectionRefinementPreviewGroup)
        {
            if (sampleGroup == null)
            {
                loggingService.Info("No sample group passed to save the refinement preview group id to.");
                return;
            }
            
            var parameters = arrayTomoDataService.GetOrCreateParameters(sampleGroup);
            parameters.SectionRefinementPreviewGroupGuid = sectionRefinementPreviewGroup?.Guid;
        }

        public WorkflowStateData GetWorkflowStateData(ILayerGroup sampleGroup)
        {
            var parameters = arrayTomoDataService.GetOrCreateParameters(sampleGroup);
            
            // Make sure recovery of section preview LUT works, deals with corner case where, the first time a serial section array
            // is created, the object model referenced by the output of this function gets saved. Then the sample preview
            // group is auto-created when the first section is finished and this function is not called again.
            Dictionary<IAnnotationLayer, Guid> sectionPreviewLUT = new Dictionary<IAnnotationLayer, Guid>();
            if (parameters.SectionPreviewLUT != null)
            {
                foreach (KeyValuePair<Guid, Guid> pair in parameters.SectionPreviewLUT)
                {
                    // Sections that are no longer found, or that resolve to another layer type,
                    // are left out of the rebuilt mapping.
                    if (layersManagerService.FindLayer(pair.Key) is IAnnotationLayer section)
                    {
                        sectionPreviewLUT.Add(section, pair.Value);
                    }
                }
            }
            
            ILayerGroup sectionPreviewGroup = null;
            if (parameters.SectionPreviewGroupGuid != null)
            {
                // A GUID that resolves to nothing or to a layer that is not a group yields null.
                sectionPreviewGroup = layersManagerService.FindLayer(parameters.SectionPreviewGroupGuid.Value) as ILayerGroup;
            }
            
            ILayerGroup sectionRefinementPreviewGroup = null;
            if (parameters.SectionRefinementPreviewGroupGuid != null)
            {
                sectionRefinementPreviewGroup = layersManagerService.FindLayer(parameters.SectionRefinementPreviewGroupGuid.Value) as ILayerGroup;
            }

            return new WorkflowStateData(parameters.OverviewPatternImage, parameters.SectionOrderSet, sectionPreviewLUT, sectionPreviewGroup, sectionRefinementPreviewGroup, parameters.DetectionMode);
        }

        public void SaveSectionDetectionMode(ILayerGroup sampleGroup, SectionDetectionMode mode)
        {
            var parameters = arrayTomoDataService.GetOrCreateParameters(sampleGroup);
            parameters.DetectionMode = mode;
        }

        public SectionDetectionMode GetSectionDetectionMode(ILayerGroup sampleGroup)
        {
            var parameters = arrayTomoDataService.GetOrCreateParameters(sampleGroup);
            return parameters.DetectionMode;
        }

        public void SetRefinementImageFile(IAnnotationLayer section, string imageFile, Length pixelSize)
        {
            // This uses GetParameters rather than GetOrCreateParameters, so the section must
            // already have parameters.
            var parameters = arrayTomoDataService.GetParameters(section);
            parameters.RefinementImageFile = imageFile;
            parameters.RefinementImagePixelSize = pixelSize;
        }

        public Tuple<string, Length> GetRefinementImageFileName(IAnnotationLayer section)
        {
            var parameters = arrayTomoDataService.GetParameters(section);
            var imageFile = parameters.RefinementImageFile;
            var pixelSize = parameters.RefinementImagePixelSize;
            // File.Exists returns false for a null or empty path, so an unset file also yields
            // null; only the path is cleared, and the stored pixel size stays in place.
            if (!File.Exists(imageFile))
            {
                parameters.RefinementImageFile = null;
                return null;
            }
            return new Tuple<string, Length>(imageFile, pixelSize);
        }
    }
}
