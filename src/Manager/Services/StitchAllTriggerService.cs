/*
 * Listens for completed acquisition jobs and queues a stitch to a TIFF file for a
 * single-acquisition job whose tile layer sits in an array tomography tileset array group with
 * stitching during acquisition enabled. The job handler stops at the first check that fails.
 * Output goes into a subdirectory named after the group, under the group's stitched-results
 * directory. Several stitching options are read from the current stitching settings at the moment
 * the job is queued.
 */
using Rendario.Applications.Perseus.Interfaces;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using System;
using SystemInterface.IO;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services
{
    public class StitchAllTriggerService
    {
        private readonly IStitchingService stitchingService;
        private readonly ILayersManagerService layersManagerService;
        private readonly IArrayTomoDataService arrayTomoDataService;
        private readonly IConfigurationService configurationService;
        private readonly IPath pathWrap;
        private readonly IDirectory directoryWrap;
        private readonly IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService;

        /// <summary>
        /// jobDirector is used only to subscribe and is not stored; the subscription is never
        /// removed.
        /// </summary>
        public StitchAllTriggerService(IAcquisitionJobDirector jobDirector, IStitchingService stitchingService, IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService, 
            ILayersManagerService layersManagerService, IArrayTomoDataService arrayTomoDataService, IConfigurationService configurationService, IPath pathWrap, IDirectory directoryWrap)
        {
            this.stitchingService = stitchingService;
            this.layersManagerService = layersManagerService;
            this.arrayTomoDataService = arrayTomoDataService;
            this.configurationService = configurationService;
            this.pathWrap = pathWrap;
            this.directoryWrap = directoryWrap;
            this.arrayTomoLayerTypeIdentifierService = arrayTomoLayerTypeIdentifierService;
            jobDirector.JobCompleted += JobDirector_JobCompleted;
        }

        private void JobDirector_JobCompleted(object sender, JobEventArgs e)
        {
            if (e.Job is ISingleAcquisitionJob job)
            {
                // Jobs whose tile layer GUID no longer resolves to a tile layer are ignored.
                if (!(layersManagerService.FindLayer(job.TileLayerGuid) is ITileLayer layer))
                    return;

                var parent = layersManagerService.FindParent(layer.Guid);
                if (parent == null) 
                    return;
                
                // Stitch the layer to file if both the layer and the parent layergroup are part of an AT tileset array group and if
                // the reference parameter indicate that we do wish to stitch the layer
                if (!IsJobPartOfTsArrayGroup(layer, parent))
                    return;
                
                var parameters = arrayTomoDataService.GetParameters(parent);
                // The group must have parameters and the StitchDuringAcquisition flag set;
                // otherwise nothing is queued.
                if (parameters == null || !parameters.StitchDuringAcquisition)
                    return;
                    
                QueueStitchToFileJob(layer, parent, parameters);
            }
        }

        private bool IsJobPartOfTsArrayGroup(ITileLayer layer, ILayerGroup tsArrayLayerGroup)
        {
            // The tile-layer check resolves through the layer's parent in the type identifier, and
            // the parent group must also be a tileset array group.
            if(!arrayTomoLayerTypeIdentifierService.IsLayerFromArrayTomo(layer))
                return false;           
            
            return arrayTomoLayerTypeIdentifierService.GetArrayTomoLayerType(tsArrayLayerGroup) == ArrayTomoLayerType.TilesetArrayGroup;
        }
        
        private void QueueStitchToFileJob(ITileLayer layer, ILayerGroup tsArrayLayerGroup, LayerGroupParameters tsArrayGroupParams)
        {            
            // Compose output file name, first create a directory with same name as the TS array to hold the stitched assembled TS images
            var subDir = pathWrap.Combine(tsArrayGroupParams.StitchedResultsDirectory, tsArrayLayerGroup.DisplayName);
            // The directory is created before queuing so the stitch has somewhere to write; e.g. a
            // results directory D and a group "Array A" give D combined with "Array A".
            directoryWrap.CreateDirectory(subDir);
            // A tile layer named "Array A-0003" produces "Array A-0003 (stitched).tif" inside that
            // subdirectory.
            var fullStitchingResultFileName = pathWrap.Combine(subDir, layer.DisplayName + " (stitched).tif");

            // Crop, blend, brightness normalization and calculated-position options come from the
            // stitching settings read at this moment; the remaining booleans and nulls are passed
            // as fixed values.
            QueueStitchJobParameters queueStitchJobParameters = new QueueStitchJobParameters(layer, null, fullStitchingResultFileName, configurationService.GetSettings<IStitchingSettings>().CropStitchedImage,
                configurationService.GetSettings<IStitchingSettings>().BlendStitchedTiles, false, true, true, 
                true, false, false, configurationService.GetSettings<IStitchingSettings>().NormalizeBrightess, null, null,
                configurationService.GetSettings<IStitchingSettings>().UseCalculatedPositions);
            stitchingService.QueueStitchJob(queueStitchJobParameters);
        }
    }
}
