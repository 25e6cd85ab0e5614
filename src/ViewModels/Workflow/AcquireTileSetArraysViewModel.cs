/*
 * Presents the tileset arrays of an AcquireTileSetsStep as an ordered queue the user can
 * rearrange, and starts acquisition in that order. The step's events keep the queue in line with
 * its arrays: a full refresh replaces the queue, single additions and removals edit it, and every
 * change renumbers the entries. JobRunning and CanAcquire are read through from the step, and its
 * change events are passed on as property notifications. The acquire command hands the step the
 * AcquireBySection choice and a copy of the queue in its current order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Maps.Plugins.Interfaces;
using Maps.Plugins.ViewModels;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps;
using System.Windows;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels.Workflow
{
    public class AcquireTileSetArraysViewModel : ViewModelBase
    {
        private bool acquireBySection;
        private readonly AcquireTileSetsStep step;

        public ICommand AcquireTileSetArraysCommand { get; }

        public bool AcquireBySection
        {
            get
            {
                return this.acquireBySection;
            }
            set
            {
                if(this.acquireBySection != value)
                {
                    this.acquireBySection = value;
                    this.OnPropertyChanged(nameof(this.AcquireBySection));
                }
            }
        }

        /// <summary>
        /// Queue in acquisition order; each entry shows its 1-based position, which ReindexArrays
        /// keeps current.
        /// </summary>
        public ObservableCollection<TileSetArrayOrderViewModel> OrderedTileSetArrays { get; private set; }

        public bool JobRunning
        {
            get
            {
                return this.step.JobRunning;
            }
        }

        public bool CanAcquire
        {
            get
            {
                return this.step.CanAcquire;
            }
        }
        
        public AcquireTileSetArraysViewModel(AcquireTileSetsStep step)
        {
            OrderedTileSetArrays = new ObservableCollection<TileSetArrayOrderViewModel>();

            this.BringForwardCommand = new MapsCommand(this.BringForward, "BringForwardCommand");
            this.SendBackCommand = new MapsCommand(this.SendBack, "BringForwardCommand");

            this.step = step;

            this.step.JobRunningChanged += (sender, args) =>
            {
                this.OnPropertyChanged(nameof(JobRunning));
            };

            this.step.CanAcquireChanged += (sender, args) =>
            {
                this.OnPropertyChanged(nameof(CanAcquire));
            };

            this.step.AvailableTileSetArraysChanged += (o, e) =>
            {
                this.PopulateOrderedTileSetArrays(e.TileSetArrays);
            };

            this.step.TileSetArrayAdded += (o, e) =>
            {
                this.AddTileSetArray(e.TileSetArrayAdded);
            };

            this.step.TileSetArrayRemoved += (o, e) =>
            {
                this.RemoveTileSetArray(e.TileSetArrayRemoved);
            };

            this.AcquireTileSetArraysCommand = new MapsCommand(o =>
            {
                this.step.AcquireTileSetArrays(acquireBySection, GetEnumerableOrderedList());
            }, "AcquireTileSetArraysCommand");
        }

        /// <summary>
        /// Copies the queue's layer groups into a new list, so the step receives the order as it
        /// stood when the command ran.
        /// </summary>
        private IEnumerable<ILayerGroup> GetEnumerableOrderedList()
        {
            var returnValue = new List<ILayerGroup>();
            foreach (TileSetArrayOrderViewModel vm in OrderedTileSetArrays)
            {
                returnValue.Add(vm.LayerGroup);
            }
            return returnValue;
        }

        /// <summary>
        /// Full refresh from the step. The clear and each addition are sent to the UI dispatcher as
        /// separate calls, and the entries are numbered once all of them are added.
        /// </summary>
        private void PopulateOrderedTileSetArrays(IList<ILayerGroup> tileSetArrays)
        {
            Application.Current.Dispatcher.Invoke(() => { OrderedTileSetArrays.Clear(); });
            foreach (var arrayLayerGroup in tileSetArrays)
            {
                Application.Current.Dispatcher.Invoke(() => { OrderedTileSetArrays.Add(new TileSetArrayOrderViewModel(arrayLayerGroup, 0)); });
            }
            this.ReindexArrays();
        }

        private void AddTileSetArray(ILayerGroup layerGroup)
        {
            OrderedTileSetArrays.Add(new TileSetArrayOrderViewModel(layerGroup, 0));
            this.ReindexArrays();
        }

        private void RemoveTileSetArray(ILayerGroup layerGroup)
        {

            var vm = FindTileSetArrayVM(layerGroup);

            if (vm != null)
            {
                OrderedTileSetArrays.Remove(vm);
                this.ReindexArrays();
            }
        }

        /// <summary>
        /// Compares by reference and returns the first entry that wraps the given group, or null.
        /// </summary>
        private TileSetArrayOrderViewModel FindTileSetArrayVM(ILayerGroup layerGroup)
        {
            foreach (TileSetArrayOrderViewModel vm in OrderedTileSetArrays)
            {
                if (vm.LayerGroup == layerGroup)
                {
                    return vm;
                }
            }
            return null;
        }

        private TileSetArrayOrderViewModel selectedQueueItem;
        public TileSetArrayOrderViewModel SelectedQueueItem
        {
            get { return this.selectedQueueItem; }
            set
            {
                if (this.selectedQueueItem != value)
                {
                    this.selectedQueueItem = value;
                    this.OnPropertyChanged(nameof(this.SelectedQueueItem));
                }
            }
        }

        public ICommand BringForwardCommand { get; }
        /// <summary>
        /// Moves the given entry one place toward the front and renumbers the queue; the front
        /// entry, or a parameter that is not in the queue, leaves the order unchanged.
        /// </summary>
        private void BringForward(object param)
        {
            if (param is TileSetArrayOrderViewModel vm)
            {
                var index = OrderedTileSetArrays.IndexOf(vm);
                if (index > 0)
                {
                    OrderedTileSetArrays.Move(index, index - 1);
                    this.ReindexArrays();
                }
            }
        }

        /// <summary>
        /// Numbers the entries 0, 1, 2 and so on in queue order; each entry raises a DisplayName
        /// change.
        /// </summary>
        private void ReindexArrays()
        {
            int index = 0;
            foreach (var arrayVM in OrderedTileSetArrays)
            {
                arrayVM.UpdateIndex(index++);
            }
        }

        public ICommand SendBackCommand { get; }
        /// <summary>
        /// Moves the given entry one place toward the back and renumbers the queue; the last entry
        /// stays where it is.
        /// </summary>
        private void SendBack(object param)
        {
            if (param is TileSetArrayOrderViewModel vm)
            {
                var index = OrderedTileSetArrays.IndexOf(vm);
                if (index < OrderedTileSetArrays.Count - 1)
                {
                    OrderedTileSetArrays.Move(index, index + 1);
                    this.ReindexArrays();
                }
            }
        }
    }

    /// <summary>
    /// Queue entry wrapping one tileset array group. Its index is 0-based but shown 1-based; e.g.
    /// index 2 with a group named A displays as 3. A.
    /// </summary>
    public class TileSetArrayOrderViewModel : ViewModelBase
    {
        internal ILayerGroup LayerGroup { get; private set; }

        private int index;
        public TileSetArrayOrderViewModel(ILayerGroup group, int index = 0)
        {
            this.LayerGroup = group;
            this.index = index;
        }

        public string DisplayName
        {
            get
            {
                return $"{index + 1}. {this.LayerGroup.DisplayName}";
            }
        }

        /// <summary>
        /// Called by the owner after every reorder, addition or removal so that the shown number
        /// follows the entry's place in the queue.
        /// </summary>
        public void UpdateIndex(int i)
        {
            this.index = i;
            this.OnPropertyChanged(nameof(DisplayName));
        }
    }
}
