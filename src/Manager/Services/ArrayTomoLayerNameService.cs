/*
 * Builds and maintains display names for array tomography layers: fixed group names, zero-padded
 * section names, preview names, and tileset names derived from their parent array group. When a
 * registered array group's DisplayName changes, its tilesets are renamed from their section
 * indices. When the tool is online and the job queue's busy state changes, renaming of tileset
 * array groups in the current sample array is blocked or allowed. Section indices come from the
 * data service through the layer helper, so every tileset must already belong to a section that
 * has parameters.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Maps.Common.PerseusBase;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services
{
    public class ArrayTomoLayerNameService : IArrayTomoLayerNameService
    {
        private readonly IJobQueueIsBusyService jobQueueIsBusyService;
        private readonly IArrayTomoLayerHelper arrayTomoLayerHelper;
        private readonly IArrayTomoDataService arrayTomoDataService;
        private readonly IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService;

        private const string defaultSampleArrayName = "Serial Section Array";
        private const string sectionGroupName = "Section Outlines";
        private const string sectionName = "Section";
        private const string sectionPreviewGroupName = "Section Previews";
        private const string sectionRefinementPreviewGroupName = "Section Refinements";
        private const string defaultTileSetArrayName = "Array Tile Set";
        private const string sectionPreviewPostfix = "-preview";
        /// <summary>
        /// Separates the array name from the padded index, and also marks the end of each name
        /// during the first renaming pass.
        /// </summary>
        private const char TileSetIndexDelimiter = '-';

        public string DefaultSampleArrayName => defaultSampleArrayName;
        public string SectionGroupName => sectionGroupName;
        public string SectionPreviewGroupName => sectionPreviewGroupName;
        public string SectionRefinementPreviewGroupName => sectionRefinementPreviewGroupName;
        public string DefaultTileSetArrayName => defaultTileSetArrayName;
        public string SectionPreviewPostfix => sectionPreviewPostfix;

        public ArrayTomoLayerNameService(IJobQueueIsBusyService jobQueueIsBusyService, IArrayTomoLayerHelper arrayTomoLayerHelper, 
            IArrayTomoDataService arrayTomoDataService, IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService, bool toolOnline)
        {
            this.jobQueueIsBusyService = jobQueueIsBusyService;
            this.arrayTomoLayerHelper = arrayTomoLayerHelper;
            this.arrayTomoDataService = arrayTomoDataService;
            this.arrayTomoLayerTypeIdentifierService = arrayTomoLayerTypeIdentifierService;
            // The service subscribes only when the tool is online; otherwise job-queue state never
            // changes rename permissions.
            if (toolOnline)
            {
                jobQueueIsBusyService.JobQueueIsBusyChanged += JobQueueIsBusyService_JobQueueIsBusyChanged;
            }
        }
        
        /// <summary>
        /// Left-pads with zeros up to the given number of characters, e.g. value 7 with 4 digits
        /// gives "0007", while 12345 with 4 digits is returned unchanged because it is already
        /// longer.
        /// </summary>
        public string FillNumberWithZeros(int value, int digits) 
        {
            string fullIndex = value.ToString();
            int currentLength = fullIndex.Length;

            if (currentLength < digits)
            {
                int zerosToFill = digits - currentLength; 
                for (int i = 0; i < zerosToFill; i++)
                {
                    fullIndex = "0" + fullIndex;
                }
            }

            return fullIndex;
        }
        
        public string GenerateSectionName(int sectionIndex)
        {
            // Index 3 gives "Section 0003".
            return sectionName + " " + FillNumberWithZeros(sectionIndex, 4); 
        }

        public void RegisterTileSetArrayForNamingChange(ILayerGroup tileSetArrayGroup)
        {
            if (tileSetArrayGroup is INotifyPropertyChanged notifier)
            {
                // The anonymous handler is never unsubscribed, so registering the same group twice
                // renames its tilesets twice on each change.
                notifier.PropertyChanged += delegate (object sender, PropertyChangedEventArgs args)
                {
                    if (args.PropertyName.Equals("DisplayName"))
                    {
                        EnsureCorrectTileSetNames(tileSetArrayGroup);
                    }
                };
            }
        }

        private void EnsureCorrectTileSetNames(ILayerGroup array)
        {
            // The snapshot is taken once, so both passes visit the same tilesets in the same
            // order; the foreach casts every child to ITileLayer, so any non-tile child throws
            // InvalidCastException.
            List<ILayer> tilesets = array.Layers.ToList();
            const char delimiter = TileSetIndexDelimiter;

            // First order the tilesets to the display name + index
            foreach (ITileLayer layer in tilesets)
            {
                // First find the section to gain access to the index
                IAnnotationLayer section = arrayTomoLayerHelper.FindSectionThatHasTileLayer(layer);
                SectionParameters parameters = arrayTomoDataService.GetParameters(section);
                // For an array named "Array A" and section index 3, this temporarily gives "Array
                // A-0003-".
                string newName = array.DisplayName + delimiter + FillNumberWithZeros(parameters.SectionIndex, 4) + delimiter.ToString();
                layer.DisplayName = newName;
            }
            // Then remove the delimiter
            foreach (ITileLayer layer in tilesets)
            {
                // Strips the trailing delimiter added in the first pass, turning "Array A-0003-"
                // into "Array A-0003"; because the index is all digits, only that final '-' is
                // removed.
                layer.DisplayName = layer.DisplayName.TrimEnd(delimiter);
            }
        }

        public string GetSectionPreviewNameForSection(IAnnotationLayer section)
        {
            // A section named "Section 0003" maps to "Section 0003-preview".
            return section.DisplayName + SectionPreviewPostfix;
        }

        /// <summary>
        /// Only direct children of the current sample array group that are layer groups identified
        /// as tileset array groups are touched, and nothing happens when no sample array group is
        /// current.
        /// </summary>
        private void JobQueueIsBusyService_JobQueueIsBusyChanged(object sender, System.EventArgs e)
        {
            if (arrayTomoLayerHelper.CurrentSampleArrayGroup != null)
            {
                foreach (ILayer layer in arrayTomoLayerHelper.CurrentSampleArrayGroup.Layers)
                {
                    ILayerGroup layerGroup = layer as ILayerGroup;
                    if (layerGroup != null && arrayTomoLayerTypeIdentifierService.GetArrayTomoLayerType(layer) == ArrayTomoLayerType.TilesetArrayGroup)
                    {
                        if (jobQueueIsBusyService.JobQueueIsBusy)
                        {
                            // Clearing only the Rename flag leaves all other permissions on the
                            // group as they were.
                            layerGroup.Permissions &= ~LayerPermission.Rename; //make rename disallowed
                        }
                        else
                        {
                            layerGroup.Permissions |= LayerPermission.Rename; //make rename allowed
                        }
                    }
                }
            }
        }
    }
}
