/*
 * Removes plugin layers and stored parameters when sections or tile sets are destroyed, then
 * tidies what remains. Destroyed handlers registered per section or tile set do the immediate work
 * and start three one-second, one-shot timers that batch follow-up work. The timers drive
 * renumbering of the sections, deleting emptied groups, and stripping a temporary trailing marker
 * from renamed layers. Restarting a timer on each request means a burst of deletions produces one
 * run, one second after the last request. Each timer's work runs through the dispatcher, and all
 * three lists and timers are shared state touched from these handlers.
 */
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services
{
	/// <summary>
	/// The class is responsible for cleaning up when we delete tile sets or sections.
	/// Layer cleanup logic should be in this class.
	/// </summary>
	public sealed class ArrayTomoCleanUpService : IArrayTomoCleanUpService, IDisposable
    {
        /// <summary>
        /// Appended to every name set during renumbering and stripped by the trim pass; TrimEnd
        /// removes every trailing '-' character, not just one.
        /// </summary>
        private const string layerNameTrimKey = "-";
        private IArrayTomoDataService arrayTomoDataService;
        private IArrayTomoLayerNameService arrayTomoLayerNameService;
        private IArrayTomoLayerHelper arrayTomoLayerHelper;
        private IArrayTomoWorkflowStateService arrayTomoWorkflowStateService;
        private readonly IDialogService dialogService;
        private readonly ILayersManagerService layersManagerService;
        private readonly IDispatcherService dispatcherService;
        private readonly ILayerDeletionHelper layerDeletionHelper;
        private readonly IATLoggingService loggingService;
        /// <summary>
        /// Parent groups of destroyed tile sets waiting to be checked for emptiness; the Contains
        /// check in CleanupTileLayer keeps each group in the list once.
        /// </summary>
        private List<ILayerGroup> tilesetArraysToCheckCleanup = new List<ILayerGroup>();
        /// <summary>
        /// Layers renamed with the trailing marker, drained and cleared by TrimLayerNames_Execute.
        /// </summary>
        private List<ILayer> layersToTrimNames = new List<ILayer>();
        /// <summary>
        /// Each timer waits 1000 ms; Stop followed by Start restarts that wait, so requests 0.5 s
        /// apart keep postponing the run until one second after the last.
        /// </summary>
        private Timer cleanUpSectionOrderTimer = new Timer(TimeSpan.FromSeconds(1).TotalMilliseconds);
        private Timer fullArrayTomoCleanupTimer = new Timer(TimeSpan.FromSeconds(1).TotalMilliseconds);
        private Timer layerNameTrimTimer = new Timer(TimeSpan.FromSeconds(1).TotalMilliseconds);

        /// <summary>
        /// Raised after the current sample array group is deleted by CleanupEmptyATGroup, in any of
        /// its three deletion cases.
        /// </summary>
        public event EventHandler SampleArrayGroupDeleted;

        public ArrayTomoCleanUpService(
            IDialogService dialogService,
            ILayersManagerService layersManagerService,
            IDispatcherService dispatcherService,
            IArrayTomoDataService arrayTomoDataService,
            IArrayTomoLayerNameService arrayTomoLayerNameService,
            IArrayTomoLayerHelper arrayTomoLayerHelper,
            IArrayTomoWorkflowStateService arrayTomoWorkflowStateService,
            ILayerDeletionHelper layerDeletionHelper,
            IATLoggingService loggingService)
        {
            this.dialogService = dialogService;
            this.layersManagerService = layersManagerService;
            this.dispatcherService = dispatcherService;
            this.arrayTomoDataService = arrayTomoDataService;
            this.arrayTomoLayerNameService = arrayTomoLayerNameService;
            this.arrayTomoLayerHelper = arrayTomoLayerHelper;
            this.arrayTomoWorkflowStateService = arrayTomoWorkflowStateService;
            this.layerDeletionHelper = layerDeletionHelper;
            this.loggingService = loggingService;

            // AutoReset false makes each Start produce a single Elapsed, since Elapsed is raised
            // on a thread-pool thread with no synchronizing object set.
            cleanUpSectionOrderTimer.AutoReset = false;
            // Unlike the other two timers, this handler is not wrapped here because
            // CorrectSectionOrder_Execute does its own dispatcher invoke.
            cleanUpSectionOrderTimer.Elapsed += (sender, args) => CorrectSectionOrder_Execute();
            fullArrayTomoCleanupTimer.AutoReset = false;
            fullArrayTomoCleanupTimer.Elapsed += (sender, args) => dispatcherService.Invoke(CleanupArrayTomo_Execute);
            layerNameTrimTimer.AutoReset = false;
            layerNameTrimTimer.Elapsed += (o, e) => dispatcherService.Invoke(TrimLayerNames_Execute);
        }
        
        public void RegisterSectionCleanup(IAnnotationLayer section)
        {
            // It is important calculate parameters and keep them, so when the section is destroyed, we can clean up layers
            SectionParameters parameters = arrayTomoDataService.GetOrCreateParameters(section);
            // The handler closes over the section and the parameters captured above; failures are
            // logged and shown in a dialog instead of propagating to whoever raised Destroyed.
            section.Destroyed += (sender, args) =>
            {
                try
                {
                    CleanupSection(section, parameters);
                }
                catch (Exception ex)
                {
                    this.loggingService.Error(ex.Message, ex);
                    this.dialogService.ShowUnexpectedError(
                        $"Error occurred trying to clean up a section. Message: {ex.Message}",
                        ex,
                        true);
                }
            };
        }

        public void RegisterTileSetCleanUp(ITileLayer tileSet)
        {
            // No catch here, so an exception in CleanupTileLayer reaches whatever raised
            // Destroyed.
            tileSet.Destroyed += (sender, args) => CleanupTileLayer(tileSet);
        }
        
        /// <summary>
        /// Debounced request: renumbering runs once, one second after the last call; after Dispose
        /// the timer is null and the call does nothing.
        /// </summary>
        public void CorrectSectionOrder()
        {
            cleanUpSectionOrderTimer?.Stop();
            cleanUpSectionOrderTimer?.Start();
        }

        /// <summary>
        /// Debounced like CorrectSectionOrder; queues CleanupEmptyTilesetArrayGroups and
        /// CleanupEmptyATGroup.
        /// </summary>
        private void CleanupArrayTomo()
        {
            fullArrayTomoCleanupTimer?.Stop();
            fullArrayTomoCleanupTimer?.Start();
        }

        private void CleanupSection(IAnnotationLayer section, SectionParameters parameters)
        {
            // All layer lookups finish before any deletion starts; guids whose layer no longer
            // exists are skipped.
            List<LayerData> layerDataItems = parameters.Layers.ToList();
            List<ILayer> layersToDelete = new List<ILayer>();
            foreach (LayerData layerData in layerDataItems)
            {
                ILayer layerById = this.layersManagerService.FindLayer(layerData.LayerGuid);
                if (layerById != null)
                {
                    layersToDelete.Add(layerById);
                }
            }

            foreach (ILayer item in layersToDelete)
            {
                this.layerDeletionHelper.TryDeleteLayer(item);
            }

            // The preview layer is found through the current sample array group's LUT, keyed by
            // the section Guid.
            LayerGroupParameters baseParams = this.arrayTomoDataService.GetParameters(this.arrayTomoLayerHelper.CurrentSampleArrayGroup);
            if (baseParams != null)
            {
                var lut = baseParams.SectionPreviewLUT;
                if (lut != null && lut.ContainsKey(section.Guid))
                {
                    Guid layerId = lut[section.Guid];
                    layerDeletionHelper.TryDeleteLayer(layerId);
                }
            }

            // Parameters are dropped after the layer deletions, then renumbering and group cleanup
            // are scheduled to cover the gap this section leaves.
            arrayTomoDataService.RemoveParameters(section);
            CorrectSectionOrder();
            CleanupArrayTomo();
        }

        private void CleanupTileLayer(ITileLayer tileSet)
        {
            // The tile set's LayerData entry is removed from its section's parameters, and its
            // parent group is queued for an emptiness check.
            IAnnotationLayer section = arrayTomoLayerHelper.FindSectionThatHasTileLayer(tileSet);
            SectionParameters parameters = arrayTomoDataService.GetParameters(section);
            LayerData layerData = parameters.Layers.FirstOrDefault(item => item.LayerGuid == tileSet.Guid);
            parameters.Layers.Remove(layerData);

            ILayer parent = layersManagerService.FindLayer(layerData.ParentLayerGuid);
            // The full cleanup is scheduled only when the parent group is newly queued; later tile
            // sets of an already queued group rely on the pending run.
            if (parent is ILayerGroup parentLayerGroup && !tilesetArraysToCheckCleanup.Contains(parent))
            {
                tilesetArraysToCheckCleanup.Add(parentLayerGroup);
                CleanupArrayTomo();
            }
        }

        /// <summary>
        /// Renumbers the sections in child order starting at 1 and renames them and their layers
        /// with the trailing marker. For example, sections stored as 1, 3, 4 keep 1 and become 2
        /// and 3. Only sections whose index changes are renamed. Preview layers are renamed for
        /// every section found in the LUT.
        /// </summary>
        private void CorrectSectionOrder_Execute()
        {
            dispatcherService.Invoke(
                    () =>
                    {
                        try
                        {
                            cleanUpSectionOrderTimer?.Stop();
                            int sectionIndex = 1;
                            ILayerGroup group = arrayTomoLayerHelper.CurrentSectionGroup;
                            if (group == null)
                            {
                                return;
                            }

                            foreach (var sectionObj in group.Layers)
                            {
                                if (sectionObj is IAnnotationLayer)
                                {
                                    var section = sectionObj as IAnnotationLayer;
                                    var sectionParams = arrayTomoDataService.GetParameters(section);
                                    // A section without parameters is not renamed but still uses
                                    // up an index, because the increment below still runs.
                                    if (sectionParams != null)
                                    {
                                        if (sectionParams.SectionIndex == sectionIndex)
                                        {
                                            sectionIndex++;
                                            continue;
                                        }

                                        sectionParams.SectionIndex = sectionIndex;
                                        section.DisplayName = arrayTomoLayerNameService.GenerateSectionName(sectionIndex) + layerNameTrimKey;
                                        AddLayerToTrim(section);

                                        foreach (var layerData in sectionParams.LayerData)
                                        {
                                            var parent = layersManagerService.FindLayer(layerData.ParentLayerGuid);
                                            var layer = layersManagerService.FindLayer(layerData.LayerGuid);
                                            // Each layer name is built from its parent's current
                                            // name plus the zero-filled index, with the marker
                                            // between parts and at the end.
                                            layer.DisplayName =
                                                $"{parent.DisplayName}{layerNameTrimKey}{arrayTomoLayerNameService.FillNumberWithZeros(sectionIndex, 4)}{layerNameTrimKey}";
                                            AddLayerToTrim(layer);
                                        }
                                    }
                                }
                                else
                                {
                                    // Caught below, logged and shown; renames already made before
                                    // this point stay in place.
                                    throw new Exception("Invalid layer type found in the section group");
                                }

                                sectionIndex++;
                            }

                            if (arrayTomoLayerHelper.CurrentSampleArrayGroup == null)
                            {
                                return;
                            }

                            // This LUT comes from the workflow state and is keyed by the section
                            // object, unlike the Guid-keyed LUT in CleanupSection.
                            var lut = arrayTomoWorkflowStateService.GetWorkflowStateData(arrayTomoLayerHelper.CurrentSampleArrayGroup).SectionPreviewLUT;
                            foreach (var layer in group.Layers)
                            {
                                var section = layer as IAnnotationLayer;
                                if (lut.ContainsKey(section))
                                {
                                    Guid layerId = lut[section];
                                    ILayer previewLayer = this.layersManagerService.FindLayer(layerId);
                                    if (previewLayer != null)
                                    {
                                        // The marker is trimmed from the section name just set
                                        // above before the preview postfix is added, so the
                                        // preview name carries only one trailing marker.
                                        string name = section.DisplayName.TrimEnd(layerNameTrimKey.ToCharArray()) + this.arrayTomoLayerNameService.SectionPreviewPostfix + layerNameTrimKey;
                                        previewLayer.DisplayName = name;
                                        AddLayerToTrim(previewLayer);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            this.loggingService.Error(ex.Message, ex);
                            this.dialogService.ShowUnexpectedError(
                                $"Error occurred during cleanup of layer names. Message: {ex.Message}",
                                ex,
                                true);
                        }
                    });
        }

        /// <summary>
        /// Empty tile set groups are handled before the sample array group's contents are counted.
        /// </summary>
        private void CleanupArrayTomo_Execute()
        {
            fullArrayTomoCleanupTimer?.Stop();
            this.CleanupEmptyTilesetArrayGroups();
            this.CleanupEmptyATGroup();
        }

        private void TrimLayerNames_Execute()
        {
            // Runs on the dispatcher, like AddLayerToTrim's callers, so the list is not modified
            // during this loop; a duplicate entry is harmless because trimming twice gives the
            // same name.
            foreach (var layer in layersToTrimNames)
            {
                layer.DisplayName = layer.DisplayName.TrimEnd(layerNameTrimKey.ToCharArray());
            }

            layersToTrimNames.Clear();
        }

        private void AddLayerToTrim(ILayer layer)
        {
            // Stop before adding and Start after, so the trim runs one second after the last layer
            // was queued.
            layerNameTrimTimer?.Stop();
            layersToTrimNames.Add(layer);
            layerNameTrimTimer?.Start();
        }

        private void CleanupEmptyATGroup()
        {
            // We are removing empty sample array group if there are no other tile sets to work with
            var currentSampleArrayGroup = arrayTomoLayerHelper.CurrentSampleArrayGroup;
            if (currentSampleArrayGroup == null)
            {
                return;
            }

            // The sample array group is deleted when it has no children, or when its section group
            // is missing or empty; only a non-empty section group keeps it.
            if (currentSampleArrayGroup.Layers.Count == 0)
            {
                this.layerDeletionHelper.TryDeleteLayer(currentSampleArrayGroup);
                arrayTomoDataService.RemoveParameters(currentSampleArrayGroup);

                SampleArrayGroupDeleted?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                var currentSectionsGroup = arrayTomoLayerHelper.CurrentSectionGroup;
                if (currentSectionsGroup != null)
                {
                    if (currentSectionsGroup.Layers.Count == 0)
                    {
                        //group is empty, remove it
                        this.layerDeletionHelper.TryDeleteLayer(currentSectionsGroup);
                        // The section group is removed before its parent sample array group, each
                        // with its stored parameters.
                        arrayTomoDataService.RemoveParameters(currentSectionsGroup);
                        this.layerDeletionHelper.TryDeleteLayer(currentSampleArrayGroup);
                        arrayTomoDataService.RemoveParameters(currentSampleArrayGroup);
                        SampleArrayGroupDeleted?.Invoke(this, EventArgs.Empty);
                    }
                }
                else
                {
                    this.layerDeletionHelper.TryDeleteLayer(currentSampleArrayGroup);
                    arrayTomoDataService.RemoveParameters(currentSampleArrayGroup);
                    SampleArrayGroupDeleted?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private void CleanupEmptyTilesetArrayGroups()
        {
            try
            {
                // The loop iterates a snapshot, so the list can change while deletions run without
                // breaking it.
                var tilesetArraysToCheckCleanupCopy = tilesetArraysToCheckCleanup.ToList();
                foreach (var layerGroup in tilesetArraysToCheckCleanupCopy)
                {
                    // Groups already destroyed or still holding layers are left alone.
                    if (!layerGroup.IsDestroyed && layerGroup.Layers.Count == 0)
                    {
                        this.layerDeletionHelper.TryDeleteLayer(layerGroup);
                    }
                }

                // Cleared only on success; if a deletion throws, the queued groups stay for the
                // next run.
                tilesetArraysToCheckCleanup.Clear();
            }
            catch (Exception ex)
            {
                string errMessage = $"Error occurred trying to cleanup array tileset groups after tileset destroyed. Message: {ex.Message}";
                this.loggingService.Error(errMessage, ex);
                this.dialogService.ShowUnexpectedError(
                    errMessage,
                    ex,
                    true);
            }
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// disposedValue makes repeated calls no-ops, and nulling the timers turns the later ?.
        /// Stop/Start calls into no-ops.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (cleanUpSectionOrderTimer != null)
                    {
                        cleanUpSectionOrderTimer.Dispose();
                        cleanUpSectionOrderTimer = null;
                    }

                    if (fullArrayTomoCleanupTimer != null)
                    {
                        fullArrayTomoCleanupTimer.Dispose();
                        fullArrayTomoCleanupTimer = null;
                    }

                    if (layerNameTrimTimer != null)
                    {
                        layerNameTrimTimer.Dispose();
                        layerNameTrimTimer = null;
                    }
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
