/*
 * Defines the data types used by the array tomography manager, and a controller that carries a
 * move or scan rotation from one tile layer over to its sibling layers. RefinementCutoutData and
 * SectionParameters are persisted through data contracts. SectionParameters keeps an observable
 * Layers collection and a serialized LayerData list in step, and upgrades older project files when
 * they are deserialized. TileLayerCollectionController listens to events from every controlled
 * layer and records what changed under a shared lock. It then restarts a one-shot timer, and when
 * the timer fires, ApplyChanges pushes the recorded delta to the layers that ChangeMode selects.
 */
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow;
using Maps.Common.Extensions;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services.DialogService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Runtime.Serialization;
using System.Timers;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager
{
    /// <summary>
    /// Only the six private fields carry DataMember, so they alone are persisted. IsReference =
    /// true keeps shared references intact when an object graph is serialized.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true, Namespace = "http://schemas.datacontract.org/2004/07/Rendario.Applications.Perseus.Plugin.ArrayTomo.Manager")]
    public class RefinementCutoutData
    {
        [DataMember]
        private Length pixelSize;

        [DataMember]
        private Length offsetX;

        [DataMember]
        private Length offsetY;

        [DataMember]
        private Angle offsetR;

        [DataMember]
        private Length width;

        [DataMember]
        private Length height;

        public Length PixelSize
        {
            get
            {
                return pixelSize;
            }

            set
            {
                pixelSize = value;
            }
        }

        public Length OffsetX
        {
            get
            {
                return offsetX;
            }

            set
            {
                offsetX = value;
            }
        }

        public Length OffsetY
        {
            get
            {
                return offsetY;
            }

            set
            {
                offsetY = value;
            }
        }

        public Angle OffsetR
        {
            get
            {
                return offsetR;
            }

            set
            {
                offsetR = value;
            }
        }

        public Length Width
        {
            get
            {
                return width;
            }

            set
            {
                width = value;
            }
        }

        public Length Height
        {
            get
            {
                return height;
            }

            set
            {
                height = value;
            }
        }

        /// <summary>
        /// Routes each argument through its property setter, and the setters just store the value.
        /// </summary>
        public RefinementCutoutData(Length pixelSize, Length offsetX, Length offsetY, Angle offsetR, Length width, Length height)
        {
            this.PixelSize = pixelSize;
            this.OffsetX = offsetX;
            this.OffsetY = offsetY;
            this.OffsetR = offsetR;
            this.Width = width;
            this.Height = height;
        }
    }

    /// <summary>
    /// An offset that is not serializable, combining an X and Y shift with a rotation.
    /// </summary>
    public class RefinementOffset
    {
        public Length XOffset { get; set; }

        public Length YOffset { get; set; }           

        public Angle ROffset { get; set; }    

        public RefinementOffset(Length xOffset, Length yOffset, Angle rOffset)
        {
            this.XOffset = xOffset;
            this.YOffset = yOffset;
            this.ROffset = rOffset;
        }

        /// <summary>
        /// All components start at zero, so a freshly constructed instance reports IsEmpty() as
        /// true.
        /// </summary>
        public RefinementOffset()
        {
            this.XOffset = Length.FromMicrometers(0);
            this.YOffset = Length.FromMicrometers(0);
            this.ROffset = Angle.FromDegrees(0);            
        }

        /// <summary>
        /// Compares each component against zero values built with the same factory calls as the
        /// parameterless constructor. Any non-zero component makes the result false.
        /// </summary>
        public bool IsEmpty()
        {
            return this.XOffset == Length.FromMicrometers(0) &&
                this.YOffset == Length.FromMicrometers(0) &&
                this.ROffset == Angle.FromDegrees(0);
        }
    }

    /// <summary>
    /// A tree node around a layer. The setter of ChildSearchImages is private, but the list itself
    /// is mutable, so callers build the tree by adding to it.
    /// </summary>
    public class SearchImage
    {
        public ILayer Layer { get; private set; }

        public List<SearchImage> ChildSearchImages { get; private set; }

        public SearchImage(ILayer layer)
        {
            this.Layer = layer;           
            this.ChildSearchImages = new List<SearchImage>();
        }
    }

    [Serializable]
    [DataContract(IsReference = true, Namespace = "http://schemas.datacontract.org/2004/07/Rendario.Applications.Perseus.Plugin.ArrayTomo.Manager", Name = "FrameParameters")]
    //NOTE: FrameParameters is a legacy name used in project files and must be maintained.
    public class SectionParameters : BaseLayerParameters
    {
        [DataMember] 
        private int sectionIndex;

        /// <summary>
        /// Persisted with a default of -1. InternalOnDeserialized acts only when the stored value
        /// is positive, so -1 or 0 leaves SectionIndex alone.
        /// </summary>
        [DataMember]
        [OptionalField] // Using this to maintain backwards compatibility with 3.28 project files.
        private int frameIndex = -1;

        /// <summary>
        /// This is the persisted copy of the layers. The observable Layers collection is not a data
        /// member and is rebuilt from this list after deserialization.
        /// </summary>
        [DataMember]
        private List<LayerData> layers;
        public List<LayerData> LayerData
        {
            get
            {
                return this.layers;
            }
            set
            {
                layers = value;
                OnPropertyChanged("LayerData");
            }
        }

        /// <summary>
        /// The collection that callers edit. Every change to it replaces LayerData with a fresh
        /// snapshot list. The sync runs in this direction only, so assigning LayerData does not
        /// rebuild Layers.
        /// </summary>
        public ObservableCollection<LayerData> Layers
        {
            get;
            private set;
        }

        public int SectionIndex
        {
            get
            {
                return this.sectionIndex;
            }
            set
            {
                this.sectionIndex = value;
                this.OnPropertyChanged("SectionIndex");
            }
        }

        [DataMember]
        private string refinementImageFile;
        public string RefinementImageFile
        {
            get
            {
                return this.refinementImageFile;
            }
            set
            {
                this.refinementImageFile = value;
                OnPropertyChanged("RefinementImageFile");
            }
        }

        [DataMember]
        private Length refinementImagePixelSize;
        public Length RefinementImagePixelSize
        {
            get
            {
                return refinementImagePixelSize;
            }
            set
            {
                refinementImagePixelSize = value;
                OnPropertyChanged("RefinementImagePixelSize");
            }
        }

        public SectionParameters()
            : base()
        {
            // LayerData is assigned before Layers exists, so the snapshot handler below only
            // starts tracking edits made after construction.
            this.LayerData = new List<LayerData>();
            this.Layers = new ObservableCollection<LayerData>();

            // Have to manually wire up collection changed since copy-constructor TileLayerData is only
            //   called when we add a new entry instead of manipulating an existing entry.
            this.Layers.CollectionChanged += (sender, args) =>
            {
                this.LayerData = this.Layers.ToList();
            };
        }

        /// <summary>
        /// The base hook runs first. The legacy index is then moved across, for example frameIndex
        /// 3 with sectionIndex 0 gives SectionIndex 3 and raises SectionIndex. After that the
        /// Layers collection is rebuilt. LayerData must be non-null here, because the
        /// ObservableCollection copy constructor rejects null.
        /// </summary>
        protected override void InternalOnDeserialized(StreamingContext context)
        {
            base.InternalOnDeserialized(context);

            if (frameIndex > 0 && sectionIndex == 0)
            {
                // Upgrading from 3.28- project frame -> section
                SectionIndex = frameIndex;
            }
            

            // Have to manually create our ObservableCollection and wire up collection changes because
            //  there is no default constructor we can manually call.
            this.Layers = new ObservableCollection<LayerData>(this.LayerData);

            // Have to manually wire up collection changed since copy-constructor TileLayerData is only
            //   called when we add a new entry instead of manipulating an existing entry.
            this.Layers.CollectionChanged += (sender, args) =>
            {
                this.LayerData = this.Layers.ToList();
            };
        }

        /// <summary>
        /// For a SectionParameters source, it copies the layer entries by reference and the section
        /// index, then defers to the base copy with the same options. Other source types go
        /// straight to the base copy. The source is snapshotted with ToList before Clear, so
        /// copying an instance onto itself does not empty the list it iterates. Each Add fires
        /// CollectionChanged, so LayerData is rebuilt once per layer.
        /// </summary>
        public override void CopyFrom(IAcquisitionParameters iAcquisitionParameters, AcquisitionParameterCopyOptions options)
        {
            var sectionParameters = iAcquisitionParameters as SectionParameters;
            if (sectionParameters != null)
            {
                var layers = sectionParameters.Layers.ToList();
                this.Layers.Clear();
                foreach (var layerData in layers)
                {
                    this.Layers.Add(layerData);
                }
                this.SectionIndex = sectionParameters.SectionIndex;
            }

            base.CopyFrom(iAcquisitionParameters, options);
        }
    }

    /// <summary>
    /// Uses a debounce. Each layer event records the changed layer and restarts the timer, and only
    /// when the timer elapses are the sibling layers updated, in a single pass.
    /// </summary>
    public sealed class TileLayerCollectionController : INotifyPropertyChanged, IDisposable
    {
        private List<ITileLayer> tileLayersToControl = new List<ITileLayer>();

        private readonly IArrayTomoLayerHelper arrayTomoHelper;
        private readonly IDialogService dialogService;
        private readonly IATLoggingService loggingService;

        /// <summary>
        /// This is the layer whose change drives the next ApplyChanges. If several layers change
        /// before the timer fires, the last sender wins.
        /// </summary>
        private ITileLayer changedLayer;

        /// <summary>
        /// Rotation deltas accumulate here, including those during a drag. The total is added to
        /// every target's own scan rotation and then reset to Empty.
        /// </summary>
        private Angle scanRotationNetDelta = Angle.Empty;

        private LayerDraggedEventArgs currentDragData;

        private bool tileLayerDragging;

        private Length yDelta = Length.Empty;

        private Length xDelta = Length.Empty;

        private readonly object updateLock = new object();

        /// <summary>
        /// Holds "Origin" and "ScanRotation" entries and may contain duplicates, since only
        /// Contains is checked. ApplyChanges swaps in a new list, so events raised while it runs
        /// are kept for the next round.
        /// </summary>
        private List<string> tileSetParamsUpdated = new List<string>();

        /// <summary>
        /// Defaults to 2000 ms. The constructor may override the interval, and AutoReset = false
        /// makes each Start fire only once.
        /// </summary>
        private Timer updateTimer = new Timer(TimeSpan.FromSeconds(2).TotalMilliseconds);

        /// <summary>
        /// The threshold is in micrometers and is compared strictly. A delta must exceed 1e-5 µm on
        /// X or Y to count as a move.
        /// </summary>
        private double micrometerDragSensitivity = 10E-6;

        public ApplyChangesOption ChangeMode { get; set; }

        /// <summary>
        /// Runs on a thread-pool thread for System.Timers.Timer, so ApplyChanges takes updateLock
        /// to guard the state that the event handlers write.
        /// </summary>
        private void UpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            updateTimer?.Stop();

            this.ApplyChanges();
        }

        public TileLayerCollectionController(IArrayTomoLayerHelper arrayTomoHelper, IDialogService dialogService, IATLoggingService loggingService)
        {
            this.arrayTomoHelper = arrayTomoHelper;
            this.dialogService = dialogService;
            this.loggingService = loggingService;

            // An empty or missing setting keeps the 2000 ms default. A non-numeric value makes
            // double.Parse throw a FormatException from the constructor.
            var timeoutString = ConfigurationManager.AppSettings["ChannelColorCorrelation.DebounceTimeout"];

            if (!string.IsNullOrEmpty(timeoutString))
            {
                this.updateTimer.Interval = double.Parse(timeoutString);
            }

            this.updateTimer.AutoReset = false;
            this.updateTimer.Elapsed += UpdateTimer_Elapsed;
        }

        /// <summary>
        /// Unhooks the old layers, then takes a private copy of the new list. Detaching before
        /// attaching leaves one subscription per layer, even when a layer appears twice in the new
        /// list.
        /// </summary>
        public void UpdateLayersToControl(IList<ITileLayer> layers)
        {
            foreach (var layer in this.tileLayersToControl)
            {
                this.DetachHandlers(layer);
            }

            this.tileLayersToControl = layers.ToList();

            foreach (var tileLayer in this.tileLayersToControl)
            {
                this.DetachHandlers(tileLayer);
                this.AttachHandlers(tileLayer);
            }
        }

        /// <summary>
        /// Example with controlled layers [A, B, C, D] and current layer C. Single gives C, All
        /// gives the controlled list itself, Previous gives A, B, C, and Following gives C, D. If C
        /// is absent, Previous returns every layer and Following returns none. Any other mode
        /// yields an empty list.
        /// </summary>
        private List<ITileLayer> GetListOfLayersToChange(ITileLayer currentLayer)
        {
            var listOfLayersToChange = new List<ITileLayer>();
            switch (this.ChangeMode)
            {
                case ApplyChangesOption.Single:
                    listOfLayersToChange.Add(currentLayer);
                    break;
                case ApplyChangesOption.All:
                    listOfLayersToChange = this.tileLayersToControl;
                    break;
                case ApplyChangesOption.Previous:
                    foreach (var layer in this.tileLayersToControl)
                    {
                        listOfLayersToChange.Add(layer);
                        if (layer.Equals(currentLayer))
                        {
                            break;
                        }
                    }

                    break;
                case ApplyChangesOption.Following:
                    var found = false;
                    foreach (var layer in this.tileLayersToControl)
                    {
                        if (!found && layer.Equals(currentLayer))
                        {
                            found = true;
                        }

                        if (found)
                        {
                            listOfLayersToChange.Add(layer);
                        }
                    }

                    break;
                default:
                    break;
            }

            return listOfLayersToChange;
        }

        private void AttachHandlers(ITileLayer tileLayer)
        {
            tileLayer.DragFinished += this.TileLayerDragged;
            tileLayer.DragStarted += this.TileLayerDragStarted;
            tileLayer.OriginChanged += this.TileLayerOriginChanged;
            tileLayer.ScanRotationChanged += this.ScanRotationChanged;
        }

        private void DetachHandlers(ITileLayer tileLayer)
        {
            tileLayer.DragFinished -= this.TileLayerDragged;
            tileLayer.DragStarted -= this.TileLayerDragStarted;
            tileLayer.OriginChanged -= this.TileLayerOriginChanged;
            tileLayer.ScanRotationChanged -= this.ScanRotationChanged;
        }

        private void StartUpdateCountdown()
        {
            updateTimer?.Stop();
            updateTimer?.Start();
        }

        /// <summary>
        /// The whole update runs inside a performance log scope and a waiting dialog. Holding the
        /// lock stops handlers on other threads from changing the deltas halfway through.
        /// </summary>
        private void ApplyChanges()
        {
            using (this.loggingService.LogPerformance("Synchronizing tile set array locations"))
            {
                using (var progDialogVM = dialogService.ShowWaitingDialog("Updating tile set positions. Please Wait...", "Updating Tile Set Array"))
                {
                    lock (updateLock)
                    {
                        var parameterUpdateList = this.tileSetParamsUpdated;
                        this.tileSetParamsUpdated = new List<string>();
                        try
                        {
                            if (changedLayer != null)
                            {
                                // The section is looked up before the membership check. If the
                                // lookup yields null, reading Rotation throws, and the catch below
                                // logs the error.
                                var selectedSection = this.arrayTomoHelper.FindSectionThatHasTileLayer(changedLayer);
                                var selectedSectionRotation = selectedSection.Rotation;

                                if (!this.tileLayersToControl.Contains(changedLayer))
                                {
                                    // Returning here still runs the finally block, so the recorded
                                    // state is cleared and the dialog closes.
                                    return;
                                }

                                var layersToUpdate = this.GetListOfLayersToChange(changedLayer);
                                double done = 0;
                                double total = layersToUpdate.Count;
                                foreach (var tileLayer in layersToUpdate)
                                {
                                    // The layer that changed is skipped. Layers with acquired
                                    // tiles are not moved, but they still advance the progress
                                    // count.
                                    if (!tileLayer.Equals(changedLayer))
                                    {
                                        if (!tileLayer.HasAcquiredTiles)
                                        {
                                            if (parameterUpdateList.Contains("ScanRotation"))
                                            {
                                                var newScanRotation = (MathHelper.NormalizeAngleTo360(tileLayer.ScanRotation.ToBaseType() + this.scanRotationNetDelta));
                                                // The handler is unhooked around the assignment so
                                                // that the controller's own write does not add to
                                                // scanRotationNetDelta or restart the timer.
                                                tileLayer.ScanRotationChanged -= this.ScanRotationChanged;
                                                tileLayer.ScanRotation = newScanRotation.ToPluginType();
                                                tileLayer.ScanRotationChanged += this.ScanRotationChanged;
                                            }

                                            if (parameterUpdateList.Contains("Origin"))
                                            {
                                                this.SetNewOrigin(tileLayer, selectedSection, selectedSectionRotation);
                                            }
                                        }

                                        ++done;
                                        progDialogVM.Content.UpdateProgress(100 * done / total);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            this.loggingService.Error("Error occurred trying to update sibling AT tile layers. Ex: " + ex.Message, ex);
                        }
                        finally
                        {
                            // The state is reset even after an error, so a failed pass cannot leak
                            // its deltas into the next debounce round.
                            this.changedLayer = null;
                            this.scanRotationNetDelta = Angle.Empty;
                            this.currentDragData = null;
                            this.xDelta = Length.Empty;
                            this.yDelta = Length.Empty;

                            progDialogVM.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves targetLayer by the changed layer's delta, turned into the target section's frame.
        /// deltaR is the target section's rotation minus the selected section's rotation. The
        /// current and moved positions are both adjusted by deltaR around the selected section's
        /// origin, and only their difference is added to the target origin. With deltaR zero, the
        /// target moves by exactly xDelta and yDelta.
        /// </summary>
        private void SetNewOrigin(ITileLayer targetLayer, IAnnotationLayer selectedSection, Angle selectedSectionRotation)
        {
            var targetLayerRotation = Angle.Empty;

            // Drag deltas take priority over those recorded by TileLayerOriginChanged.
            if (this.currentDragData != null)
            {
                this.xDelta = this.currentDragData.XDelta.ToBaseType();
                this.yDelta = this.currentDragData.YDelta.ToBaseType();
            }

            if (this.xDelta != Length.Empty || this.yDelta != Length.Empty || targetLayerRotation != Angle.Empty)
            {
                // The changed layer's current origin is the reference point, and newPosition is
                // that origin moved by the recorded delta.
                var currentPosition = this.changedLayer.Origin.ToBaseType();
                var newPosition = new Position(
                        currentPosition.X + this.xDelta,
                        currentPosition.Y + this.yDelta,
                        currentPosition.Z,
                        currentPosition.R + targetLayerRotation);
                var targetOrigin = targetLayer.Origin.ToBaseType();
                var deltaR = this.arrayTomoHelper.FindSectionThatHasTileLayer(targetLayer).Rotation - selectedSectionRotation;
                var currentAdjusted = MathHelper.AdjustPositionForRotation(deltaR, currentPosition, selectedSection.Origin);
                var newAdjusted = MathHelper.AdjustPositionForRotation(deltaR, newPosition, selectedSection.Origin);

                var stageXDelta = newAdjusted.X.Value - currentAdjusted.X.Value;
                var stageYDelta = newAdjusted.Y.Value - currentAdjusted.Y.Value;

                var newTargetOrigin = new Position(
                    targetOrigin.X + stageXDelta,
                    targetOrigin.Y + stageYDelta,
                    targetOrigin.Z,
                    targetOrigin.R);

                // These three handlers are unhooked so that setting Origin does not re-enter
                // TileLayerOriginChanged and start another countdown. ScanRotationChanged stays
                // attached.
                targetLayer.DragFinished -= this.TileLayerDragged;
                targetLayer.DragStarted -= this.TileLayerDragStarted;
                targetLayer.OriginChanged -= this.TileLayerOriginChanged;
                targetLayer.Origin = newTargetOrigin.ToPluginType();
                targetLayer.OriginChanged += this.TileLayerOriginChanged;
                targetLayer.DragFinished += this.TileLayerDragged;
                targetLayer.DragStarted += this.TileLayerDragStarted;
            }
        }

        /// <summary>
        /// Marks the end of a drag. The pending countdown is stopped, the drag data is recorded,
        /// and Origin is queued if either axis moved past the threshold. ScanRotation is queued if
        /// rotations accumulated during the drag, because ScanRotationChanged suppressed them while
        /// tileLayerDragging was true.
        /// </summary>
        private void TileLayerDragged(object sender, LayerDraggedEventArgs dragData)
        {
            this.updateTimer?.Stop();

            this.tileLayerDragging = false;

            lock (this.updateLock)
            {
                this.currentDragData = dragData;

                if (this.IsMoveDeltaFarEnough(dragData.YDelta.ToBaseType()) ||
                     this.IsMoveDeltaFarEnough(dragData.XDelta.ToBaseType()))
                {
                    this.tileSetParamsUpdated.Add("Origin");
                }

                if (!Angle.Empty.Equals(scanRotationNetDelta))
                {
                    this.tileSetParamsUpdated.Add("ScanRotation");
                }
            }

            this.TileLayerChanged(sender);
        }

        /// <summary>
        /// While this flag is set, origin and rotation events from the drag are not scheduled, and
        /// the drag-finished event handles them instead.
        /// </summary>
        private void TileLayerDragStarted(object sender, EventArgs eventArgs)
        {
            this.tileLayerDragging = true;
        }

        /// <summary>
        /// The delta is accumulated even during a drag, so TileLayerDragged can later see a
        /// non-empty net rotation.
        /// </summary>
        private void ScanRotationChanged(object sender, RotatedEventArgs args)
        {
            lock (this.updateLock)
            {
                this.scanRotationNetDelta += args.RDelta.ToBaseType();
            }

            if (!this.tileLayerDragging)
            {
                lock (this.updateLock)
                {
                    this.tileSetParamsUpdated.Add("ScanRotation");
                }
                this.TileLayerChanged(sender);
            }
        }

        /// <summary>
        /// Only selected layers outside a drag count here. A delta under the threshold is not
        /// stored, yet the countdown still restarts, and ApplyChanges then runs without an Origin
        /// entry.
        /// </summary>
        private void TileLayerOriginChanged(object sender, LocationChangedEventArgs locationChangedEventArgs)
        {
            if (sender is ITileLayer movedTileLayer && movedTileLayer.IsSelected && !this.tileLayerDragging)
            {
                lock (this.updateLock)
                {
                    Length yDelta = locationChangedEventArgs.YDelta.ToBaseType();
                    Length xDelta = locationChangedEventArgs.XDelta.ToBaseType();
                    if (this.IsMoveDeltaFarEnough(yDelta) ||
                        this.IsMoveDeltaFarEnough(xDelta))
                    {
                        this.tileSetParamsUpdated.Add("Origin");
                        this.xDelta = xDelta;
                        this.yDelta = yDelta;
                    }
                }

                this.TileLayerChanged(sender);
            }
        }

        /// <summary>
        /// Restarting the countdown pushes ApplyChanges back. With the 2 s interval, events at 0 s,
        /// 1 s and 2.5 s lead to a single apply at 4.5 s.
        /// </summary>
        private void TileLayerChanged(object sender)
        {
            if (sender is ITileLayer thisTileLayer)
            {
                lock (this.updateLock)
                {
                    this.changedLayer = thisTileLayer;
                }
                this.StartUpdateCountdown();
            }
        }

        private bool IsMoveDeltaFarEnough(Length delta)
        {
            return Math.Abs(delta.Micrometers) > micrometerDragSensitivity;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// After disposal the timer field is null, so the ?. calls in the handlers become no-ops.
        /// </summary>
        public void Dispose()
        {
            if (this.updateTimer != null)
            {
                this.updateTimer.Dispose();
                this.updateTimer = null;
            }
        }
    }

    /// <summary>
    /// Groups workflow state for passing around. SectionPreviewLUT maps each annotation layer to a
    /// Guid, and the constructor only stores its arguments.
    /// </summary>
    public class WorkflowStateData
    {
        public ATPatternImage OverviewPatternImage { get; set; }
        public bool SectionOrderComplete { get; set; }
        public Dictionary<IAnnotationLayer, Guid> SectionPreviewLUT { get; set; }
        public ILayerGroup SectionPreviewGroup { get; set; }
        public ILayerGroup SectionRefinementPreviewGroup { get; set; }
        public SectionDetectionMode DetectionMode { get; set; }

        public WorkflowStateData(
            ATPatternImage overviewPatternImage,
            bool sectionOrderComplete,
            Dictionary<IAnnotationLayer, Guid> sectionPreviewLut,
            ILayerGroup sectionPreviewGroup,
            ILayerGroup sectionRefinementPreviewGroup,
            SectionDetectionMode detectionMode)
        {
            OverviewPatternImage = overviewPatternImage;
            SectionOrderComplete = sectionOrderComplete;
            SectionPreviewLUT = sectionPreviewLut;
            SectionPreviewGroup = sectionPreviewGroup;
            SectionRefinementPreviewGroup = sectionRefinementPreviewGroup;
            DetectionMode = detectionMode;
        }
    }
}
