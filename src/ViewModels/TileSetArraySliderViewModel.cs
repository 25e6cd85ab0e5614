/*
 * Keeps an editable first-to-last section range for the selected tileset array group, or for the
 * group holding the selected tileset, and makes the group's tilesets match that range. When the
 * selection changes, the range is loaded from the sections that already hold a tileset of the
 * group, with updates suspended. Moving a bound, directly or through IncrementCommand, marks that
 * side as pending and restarts a one-shot debounce timer. When the timer fires, the pending lower
 * side and then the upper side are applied on a background task behind a progress dialog, copying
 * tilesets into newly covered sections or deleting them from uncovered ones. The job director's
 * state is mirrored into JobRunning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using System.Configuration;
using Maps.Common;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.ViewModels;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;
using Maps.Common.PerseusBase;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;


namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels
{
    public sealed class TileSetArraySliderViewModel : ViewModelBase
    {
        #region Fields

        private readonly IDialogService dialogService;
        private readonly IDialogFactoryService dialogFactoryService;
        private readonly ISelectionService selectionService;
        private readonly ILayersManagerService layersManagerService;
        private readonly IAcquisitionJobDirector jobDirector;
        private readonly IArrayTomoLayerHelper arrayTomoHelper;
        private readonly IArrayTomoDataService arrayTomoDataService;
        private readonly IArrayTomoLayerCreationService arrayTomoLayerCreationService;
        private readonly ITileSetArrayService tileSetArrayService;
        private readonly ILayerDeletionHelper layerDeletionHelper;
        private readonly IATLoggingService loggingService;
        private readonly IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService;        
        /// <summary>
        /// Makes range changes apply one at a time; it is taken by the timer handler and again
        /// inside the background task that does the adding and removing.
        /// </summary>
        private object updateLock = new object();

        /// <summary>
        /// One-shot debounce timer: each bound change restarts it, so a burst of changes produces a
        /// single update about 500 ms after the last one, or after the longer configured interval.
        /// </summary>
        private System.Timers.Timer updateTimer = new System.Timers.Timer(500);
        /// <summary>
        /// Pending-work flags set by the FirstSection and LastSection setters. ApplyChanges clears
        /// each one just before processing that side, so a bound moved during an update is picked
        /// up by the next timer run.
        /// </summary>
        private bool updateLowerRange;
        private bool updateUpperRange;
        /// <summary>
        /// While true, bound changes still set the pending flags but do not start the timer; it is
        /// set while the range is loaded for a new selection.
        /// </summary>
        private bool suspendUpdates;
        private bool tileArrayGroupSelected;
        private bool tilesetSelected;
        private int lastSection;
        private int firstSection;
        private int sectionCount;
        private int availableSections;
        private bool jobRunning;

        public bool TileArrayGroupSelected
        {
            get
            {
                return tileArrayGroupSelected;
            }
            set
            {
                if(tileArrayGroupSelected != value)
                {
                    tileArrayGroupSelected = value;
                    OnPropertyChanged(nameof(TileArrayGroupSelected));
                }
            }
        }
        public bool TilesetSelected
        {
            get
            {
                return tilesetSelected;
            }
            set
            {
                if(tilesetSelected != value)
                {
                    tilesetSelected = value;
                    OnPropertyChanged(nameof(TilesetSelected));
                }
            }
        }

        /// <summary>
        /// Highest section index in the range. A value equal to the current one or below
        /// FirstSection is ignored, and a value above AvailableSections is clamped to it; e.g. with
        /// FirstSection 2 and AvailableSections 10, setting 14 stores 10 and SectionCount becomes
        /// 8.
        /// </summary>
        public int LastSection
        {
            get
            {
                return lastSection;
            }
            set
            {
                if(lastSection != value && value >= this.FirstSection)
                {
                    if(value > this.AvailableSections)
                    {
                        value = this.AvailableSections;
                    }
                    lastSection = value;
                    // SectionCount is the difference of the bounds, so a range of 2..5 gives 3
                    // even though it spans four sections.
                    this.SectionCount = this.LastSection - this.FirstSection;
                    this.updateUpperRange = true;
                    this.TriggerUpdate();
                    OnPropertyChanged(nameof(LastSection));
                }
            }
        }

        /// <summary>
        /// Lowest section index in the range. A value above LastSection is ignored. A negative
        /// value is clamped to 0 only after that check, so decrementing from 0 stores 0 again but
        /// still marks the lower side pending and restarts the timer.
        /// </summary>
        public int FirstSection
        {
            get
            {
                return firstSection;
            }
            set
            {
                if(firstSection != value && value <= this.LastSection)
                {
                    if(value < 0)
                    {
                        value = 0;
                    }
                    firstSection = value;
                    this.SectionCount = this.LastSection - this.FirstSection;
                    this.updateLowerRange = true;
                    this.TriggerUpdate();
                    OnPropertyChanged(nameof(FirstSection));
                }
            }
        }
        
        public int SectionCount
        {
            get
            {
                return sectionCount;
            }
            set
            {
                if (sectionCount != value)
                {
                    sectionCount = value;
                    OnPropertyChanged(nameof(SectionCount));
                }
            }
        }

        /// <summary>
        /// Highest valid section index. It is set to the section group's layer count minus one when
        /// a tileset or group is selected, and starts at 1.
        /// </summary>
        public int AvailableSections
        {
            get
            {
                return availableSections;
            }
            set
            {
                if(availableSections != value)
                {
                    availableSections = value;
                    OnPropertyChanged(nameof(AvailableSections));
                }
            }
        }

        public bool JobRunning
        {
            get
            {
                return jobRunning;
            }
            set
            {
                if(jobRunning != value)
                {
                    jobRunning = value;
                    OnPropertyChanged(nameof(JobRunning));
                }
            }
        }

        #endregion

        #region Commands

        public ICommand IncrementCommand { get; }

        #endregion

        #region Constructors

        public TileSetArraySliderViewModel(IDialogService dialogService, IDialogFactoryService dialogFactoryService,
            ISelectionService selectionService, ILayersManagerService layersManagerService, 
            IAcquisitionJobDirector jobDirector,
            IArrayTomoLayerHelper arrayTomoHelper, IArrayTomoDataService arrayTomoDataService, IArrayTomoLayerCreationService arrayTomoLayerCreationService,
            ITileSetArrayService tileSetArrayService, ILayerDeletionHelper layerDeletionHelper,IATLoggingService loggingService, IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService)
        {
            this.dialogService = dialogService;
            this.dialogFactoryService = dialogFactoryService;            
            this.selectionService = selectionService;     
            this.layersManagerService = layersManagerService;
            this.jobDirector = jobDirector;
            this.arrayTomoHelper = arrayTomoHelper;
            this.arrayTomoDataService = arrayTomoDataService;
            this.arrayTomoLayerCreationService = arrayTomoLayerCreationService;
            this.tileSetArrayService = tileSetArrayService;
            this.layerDeletionHelper = layerDeletionHelper;
            this.loggingService = loggingService;
            this.arrayTomoLayerTypeIdentifierService = arrayTomoLayerTypeIdentifierService;

            // Selection changes drive the range reload; OnDispose detaches this handler.
            this.selectionService.CurrentLayerChanged += this.SelectedLayerChanged;
            
            IncrementCommand = new MapsCommand(this.Increment, "IncrementCommand");

            // An optional app setting can lengthen the debounce interval but never shorten it
            // below 500 ms; Double.Parse throws if the value is not a number, which fails
            // construction.
            string updateInterval = ConfigurationManager.AppSettings["ChannelColorCorrelation.DebounceTimeout"];
            if (!string.IsNullOrEmpty(updateInterval))
            {
                double newUpdateInterval = Double.Parse(updateInterval);
                if (updateTimer.Interval < newUpdateInterval)
                {
                    updateTimer.Interval = newUpdateInterval;
                }
            }

            // The timer fires once per restart instead of repeating.
            this.updateTimer.AutoReset = false;
            this.updateTimer.Elapsed += this.updateTimer_Elapsed;

            this.AvailableSections = 1;
            this.jobDirector.StateChanged += this.JobDirectorStateChanged;
        }
        #endregion

        #region EventHandlers

        /// <summary>
        /// Calling Stop and then Start restarts the countdown, which is what turns rapid slider
        /// moves into a single update. Nothing happens while suspendUpdates is set.
        /// </summary>
        private void TriggerUpdate()
        {
            if (!this.suspendUpdates)
            {
                updateTimer?.Stop();
                updateTimer?.Start();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. ApplyChanges is async void, so this lock is held only
        /// until its first await; the lock taken inside its background task is what keeps updates
        /// one at a time.
        /// </summary>
        private void updateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            updateTimer?.Stop();

            lock (this.updateLock)
            {
                this.ApplyChanges();
            }
        }

        /// <summary>
        /// Applies the pending sides on a background task while a progress dialog without a cancel
        /// button is shown, and reports any exception to the log and in an error dialog. The lower
        /// side fills progress 0–50 and the upper side fills 50–100; e.g. 40 percent through the
        /// upper side reads as 70.
        /// </summary>
        private async void ApplyChanges()
        {            
            try
            {
                // The dialog is disposed only after the awaited task ends, whether it succeeds or
                // fails.
                using(var dialog = this.dialogFactoryService.CreateProgressDialog("Updating Tile Set Array", "Updating Tile Set Array. Please wait..."))
                {
                    dialog.IsSynchronous = true;
                    dialog.IsCancelVisible = false;
                    
                    await Task.Run(() =>
                    {
                        //Need to prime the dialog since it doesn't display otherwise
                        Task.Run(() => { return dialog.ShowDialog(); });

                        // one update at a time; a bound moved meanwhile keeps its flag for the next timer run
                        lock (this.updateLock)
                        {
                            if (this.updateLowerRange)
                            {
                                this.updateLowerRange = false;
                                this.UpdateLowerRange(progress => dialog.Content.UpdateProgress(progress / 2));
                            }

                            if (this.updateUpperRange)
                            {
                                this.updateUpperRange = false;
                                this.UpdateUpperRange(progress => dialog.Content.UpdateProgress(50 + progress / 2));
                            }
                        }
                    });
                }
            }
            catch(Exception e)
            {
                var message = "Error occurred trying to update the current tile set array. message: " + e.Message;
                this.loggingService.Error(message, e);
                this.dialogService.ShowUnexpectedError(message, e);
            }
        }

        /// <summary>
        /// Handles IncrementCommand. The parameter must be an IncrementerOption; anything else
        /// fails the cast and is logged and shown as an error. Each case goes through the property
        /// setters, so clamping, pending flags and the debounce all apply; e.g. IncreaseLast when
        /// LastSection equals AvailableSections stores the same value again but still schedules an
        /// update.
        /// </summary>
        private void Increment(object parameter)
        {
            try
            {
                var option = (IncrementerOption)parameter;
                switch(option)
                {
                    case IncrementerOption.DecreaseFirst:
                        this.FirstSection--;
                        break;
                    case IncrementerOption.DecreaseLast:
                        this.LastSection--;
                        break;
                    case IncrementerOption.IncreaseFirst:
                        this.FirstSection++;
                        break;
                    case IncrementerOption.IncreaseLast:
                        this.LastSection++;
                        break;
                }
            }
            catch(Exception e)
            {
                var message = "Error occurred when trying perform an incremental change to the slider control. Message: " + e.Message;
                this.loggingService.Error(message, e);
                dialogService.ShowUnexpectedError(message, e);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the group the range applies to: the parent of the selected tileset, or the
        /// selected layer itself cast to a group, which is null if it is not one.
        /// </summary>
        private ILayerGroup GetCurrentTileSetArrayGroup()
        {
            if (this.TilesetSelected)
            {
                return this.layersManagerService.FindParent(this.selectionService.CurrentLayer.Guid);
            }
            return this.selectionService.CurrentLayer as ILayerGroup;
        }

        /// <summary>
        /// Compares the group's last occupied section with LastSection. If the range grew, tilesets
        /// are copied into each section after the last one up to LastSection; e.g. last at 3 and
        /// LastSection 5 copies into 4 and 5. If it shrank, occupied sections above LastSection are
        /// cleared from the top down; e.g. last at 6 and LastSection 4 removes 6, then 5.
        /// </summary>
        private void UpdateUpperRange(Action<double> updateProgressAction)
        {
            ILayerGroup currentTileSetArrayGroup = GetCurrentTileSetArrayGroup();
            ILayerGroup sectionGroup = this.arrayTomoHelper.CurrentSectionGroup;
            int tileSetIndex = this.FindIndexOfLastTileset(sectionGroup, currentTileSetArrayGroup.Guid);

            if (tileSetIndex < this.LastSection)
            {
                var indices = new List<int>();
                for (int i = tileSetIndex + 1; i <= this.LastSection; i++)
                {
                    indices.Add(i);
                }

                this.AddTileSetsInSections(indices, sectionGroup, currentTileSetArrayGroup, updateProgressAction);
            }
            else if (tileSetIndex > this.LastSection)
            {
                var indices = new List<int>();
                for (int i = tileSetIndex; i > this.LastSection; i--)
                {
                    indices.Add(i);
                }

                this.RemoveTileSetsInSections(indices, sectionGroup, currentTileSetArrayGroup, updateProgressAction);
            }
        }

        /// <summary>
        /// Mirrors UpdateUpperRange for the low end: a first tileset at 1 with FirstSection 3
        /// removes sections 1 and 2, and a first tileset at 4 with FirstSection 2 copies into 3,
        /// then 2. Both branches build at least one index, which RemoveTileSetsInSections relies
        /// on.
        /// </summary>
        private void UpdateLowerRange(Action<double> updateProgressAction)
        {
            ILayerGroup currentTileSetArrayGroup = GetCurrentTileSetArrayGroup();
            ILayerGroup sectionGroup = this.arrayTomoHelper.CurrentSectionGroup;            
            int tileSetIndex = this.FindIndexOfFirstTileset(sectionGroup, currentTileSetArrayGroup.Guid);

            if (tileSetIndex < this.FirstSection)
            {
                var indices = new List<int>();
                for (int i = tileSetIndex; i < this.FirstSection; i++)
                {
                    indices.Add(i);
                }

                this.RemoveTileSetsInSections(indices, sectionGroup, currentTileSetArrayGroup, updateProgressAction);
            }
            else if(tileSetIndex > this.FirstSection)
            {
                var indices = new List<int>();
                for (int i = tileSetIndex - 1; i >= this.FirstSection; i--)
                {
                    indices.Add(i);
                }

                this.AddTileSetsInSections(indices, sectionGroup, currentTileSetArrayGroup, updateProgressAction);
            }
        }

        /// <summary>
        /// Collects the group's tileset in each listed section, skipping sections that have none.
        /// If any of them hold acquired tiles, the user must answer Yes to proceed; otherwise every
        /// collected tileset is deleted and progress is reported as the percentage done.
        /// </summary>
        private void RemoveTileSetsInSections(List<int> sectionIndices, ILayerGroup sectionGroup, ILayerGroup currentTileSetArrayGroup, Action<double> updateProgressAction)
        {
            List<ITileLayer> tileLayers = new List<ITileLayer>();
            foreach (var index in sectionIndices)
            {
                var section = sectionGroup.Layers[index] as IAnnotationLayer;
                var tileLayer = this.GetTileLayerFromSection(section, currentTileSetArrayGroup.Guid);
                if (tileLayer != null)
                {
                    tileLayers.Add(tileLayer);
                }
            }

            var tileSetNamesWithData = "";
            var hasAcquiredTiles = false;
            foreach (var tileLayer in tileLayers)
            {
                if (tileLayer.HasAcquiredTiles)
                {
                    tileSetNamesWithData += tileLayer.DisplayName + "\n";
                    hasAcquiredTiles = true;
                }
            }

            var deleteWithAcquiredTiles = true;
            if (hasAcquiredTiles)
            {
                var result = this.dialogService.ShowMessage("Confirm Delete",
                  "The following tilesets have acquired data:\n\n" + tileSetNamesWithData + "\nAre you sure you want to delete these tilesets?",                                          
                  Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog.ButtonPreset.YesNo,
                  Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog.DialogIcon.Warning);
                deleteWithAcquiredTiles = (result == Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog.Result.Yes);
            }
            if (deleteWithAcquiredTiles)
            {
                // Progress is reported after each deletion, e.g. 1 of 4 reports 25; with no
                // tilesets collected the loop does not run, so nothing is divided by zero.
                var totalTileSets = tileLayers.Count;
                double tileSetsDeleted = 0;
                foreach (var tileLayer in tileLayers)
                {
                    this.layerDeletionHelper.TryDeleteLayer(tileLayer);
                    tileSetsDeleted++;
                    updateProgressAction.Invoke((100 * tileSetsDeleted) / totalTileSets);
                }
            }
            else
            {
                // On No, nothing is deleted, including tilesets without data, and the range is
                // widened back over the listed sections. The lists are built in ascending or
                // descending order, so their ends are the extremes; e.g. [6, 5] gives top 6 and
                // bottom 5. These assignments go through the setters and so schedule another
                // update, which has nothing to add or remove unless the bounds move again.
                var top = sectionIndices[0] < sectionIndices[sectionIndices.Count - 1] ? sectionIndices[sectionIndices.Count - 1] : sectionIndices[0];
                var bottom = sectionIndices[0] > sectionIndices[sectionIndices.Count - 1] ? sectionIndices[sectionIndices.Count - 1] : sectionIndices[0];
                //Okay to update the boundaries, as user cancelled the deletion
                if (this.FirstSection > bottom)
                {
                    this.FirstSection = bottom;
                }
                if (this.LastSection < top)
                {
                    this.LastSection = top;
                }
            }
        }

        /// <summary>
        /// Finds the section's parameter entry whose parent is the given group and returns the
        /// layer with that entry's layer Guid as an ITileLayer. Returns null when the section has
        /// no entries, has no entry for the group, or no such tile layer exists.
        /// </summary>
        private ITileLayer GetTileLayerFromSection(IAnnotationLayer section, Guid currentTileSetArrayGroupGuid)
        {            
            var parameters = this.arrayTomoDataService.GetParameters(section);
            if (parameters.Layers.Count == 0)
            {
                return null;
            }

            var matchingLayerData = parameters.Layers.FirstOrDefault(item => item.ParentLayerGuid == currentTileSetArrayGroupGuid);            
            if (matchingLayerData == null)
            {
                return null;
            }

            return this.layersManagerService.GetAllLayers().FirstOrDefault(layer => layer.Guid == matchingLayerData.LayerGuid) as ITileLayer;
        }

        /// <summary>
        /// Copies the group's first layer into each listed section, in list order, and registers
        /// every new tileset for synchronization. First() throws on a group with no layers;
        /// ApplyChanges catches and reports that.
        /// </summary>
        private void AddTileSetsInSections(List<int> sectionIndices, ILayerGroup sectionGroup, ILayerGroup currentTileSetArrayGroup, Action<double> updateProgressAction)
        {
            var totalTileSets = sectionIndices.Count;
            double tileSetsCopied = 0;

            foreach (var index in sectionIndices)
            {
                var section = sectionGroup.Layers[index] as IAnnotationLayer;
                var tileLayer = currentTileSetArrayGroup.Layers.First() as ITileLayer; //use the first layer as a reference
                var tileSet = this.arrayTomoLayerCreationService.CopyTileSetToSection(currentTileSetArrayGroup, section, tileLayer);
                this.tileSetArrayService.RegisterTileSetForSynchronization(tileSet);
                tileSetsCopied++;
                updateProgressAction.Invoke((100 * tileSetsCopied) / totalTileSets);
            }
        }

        /// <summary>
        /// Reloads the range when a tileset or tileset array group becomes current; any other layer
        /// just clears both selection flags and leaves the bounds as they were.
        /// </summary>
        private void SelectedLayerChanged(object sender, EventArgs eventArgs)
        {
            var currentLayer = this.selectionService.CurrentLayer;
            var layerType = this.arrayTomoLayerTypeIdentifierService.GetArrayTomoLayerType(currentLayer);

            if (layerType == ArrayTomoLayerType.Tileset || layerType == ArrayTomoLayerType.TilesetArrayGroup)
            {
                ILayerGroup tileSetArrayGroup;
                if (layerType == ArrayTomoLayerType.Tileset)
                {
                    this.TileArrayGroupSelected = false;
                    this.TilesetSelected = true;
                    tileSetArrayGroup = this.layersManagerService.FindParent(currentLayer.Guid);
                }
                else
                {
                    this.TilesetSelected = false;
                    this.TileArrayGroupSelected = true;
                    tileSetArrayGroup = currentLayer as ILayerGroup;
                }


                var sectionGroup = this.arrayTomoHelper.CurrentSectionGroup;
                // For example, 12 sections allow indices 0 to 11.
                this.AvailableSections = sectionGroup.Layers.Count - 1;
                // Updates are suspended so that loading the bounds does not start the debounce
                // timer; the pending flags are still set, so the next triggered run re-checks both
                // sides.
                this.suspendUpdates = true;
                // Worked case: going from range 5..8 to a group spanning 1..3, this first call is
                // rejected because 3 is below 5, FirstSection then becomes 1, and the repeated
                // call below takes 3. A group with no tileset in any section loads as 0..0.
                this.LastSection = this.FindIndexOfLastTileset(sectionGroup, tileSetArrayGroup.Guid);
                this.FirstSection = this.FindIndexOfFirstTileset(sectionGroup, tileSetArrayGroup.Guid);
                // again: a last section below the former first one is only taken once the first section has moved down
                this.LastSection = this.FindIndexOfLastTileset(sectionGroup, tileSetArrayGroup.Guid);
                this.suspendUpdates = false;
            }
            else
            {
                this.TilesetSelected = false;
                this.TileArrayGroupSelected = false;
            }
        }

        /// <summary>
        /// Scans the sections upward and returns the index of the first one whose parameters list a
        /// layer of the group. Returns 0 when none does, the same result as a match in section 0.
        /// Throws if a non-section layer is reached before a match.
        /// </summary>
        private int FindIndexOfFirstTileset(ILayerGroup sectionGroup, Guid currentTileSetArrayGroupGuid)
        {
            int startingIndex = 0;
            var totalSections =  sectionGroup.Layers.Count;
            for (int i = 0; i < totalSections; i++)
            {
                var section = sectionGroup.Layers[i] as IAnnotationLayer;
                if (section == null)
                {
                    throw new Exception("Non-section layer found in Section Group.");
                }
                var parameters = this.arrayTomoDataService.GetParameters(section);

                var matchingLayerData = parameters.Layers.FirstOrDefault(item => item.ParentLayerGuid == currentTileSetArrayGroupGuid);
                if (matchingLayerData == null) //is null if this section doesn't have a tileset for the current group
                {
                    continue;
                }
                else
                {
                    startingIndex = i;
                    break;
                }
            }
            return startingIndex;
        }

        /// <summary>
        /// Same scan run downward: returns the highest section index holding a tileset of the
        /// group, or 0 if none does, and throws on a non-section layer reached first.
        /// </summary>
        private int FindIndexOfLastTileset(ILayerGroup sectionGroup, Guid currentTileSetArrayGroupGuid)
        {
            int endingIndex = 0;
            for (int i = sectionGroup.Layers.Count - 1; i >= 0; i--)
            {
                var section = sectionGroup.Layers[i] as IAnnotationLayer;
                if (section == null)
                {
                    throw new Exception("Non-section layer found in section Group.");
                }
                var parameters = this.arrayTomoDataService.GetParameters(section);

                var matchingLayerData = parameters.Layers.FirstOrDefault(item => item.ParentLayerGuid == currentTileSetArrayGroupGuid);
                if (matchingLayerData == null) //is null if this section doesn't have a tileset for the current group
                {
                    continue;
                }
                else
                {
                    endingIndex = i;
                    break;
                }
            }
            return endingIndex;
        }

        /// <summary>
        /// Any state other than Idle counts as a running job.
        /// </summary>
        private void JobDirectorStateChanged(object sender, EventArgs eventArgs)
        {
            this.JobRunning = this.jobDirector.State != JobState.Idle;
        }
        #endregion

        /// <summary>
        /// Detaches both event handlers and disposes the timer; setting the timer to null makes the
        /// null-conditional calls in TriggerUpdate and the timer handler do nothing afterwards.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            if (disposing)
            {
                this.selectionService.CurrentLayerChanged -= this.SelectedLayerChanged;
                this.jobDirector.StateChanged -= this.JobDirectorStateChanged;
                updateTimer?.Dispose();
                this.updateTimer = null;
            }
            base.OnDispose(disposing);
        }
    }
}
