/*
 * Models one node of a tri-state selection tree of layers. Checking or unchecking a node pushes
 * the value down to all descendants, and each change makes the parent recompute its state from its
 * children; the parent becomes null when they disagree. Leaf nodes stay two-state. Setting
 * Selected can also expand the node, and it raises SelectedChanged.
 */
using Maps.Plugins.Interfaces;
using Maps.Plugins.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels.Workflow
{
    public class SelectableSearchImage : ViewModelBase
    {
        public EventHandler SelectedChanged;
        public ILayer Layer { get; }
        public ObservableCollection<SelectableSearchImage> ChildOverviewImages { get; set; }
        public SelectableSearchImage Parent { get; }
        public string LayerName
        {
            get
            {
                return Layer.DisplayName;
            }
        }

        private bool isExpanded;
        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }


        /// <summary>
        /// Null means the children are mixed.
        /// </summary>
        private bool? selected = false;
        public bool? Selected
        {
            get
            {
                return selected;
            }
            set
            {
                SetIsChecked(value, updateChildren: true, updateParent: true);
                // Expands the node when it ends up checked or mixed; unchecking leaves IsExpanded
                // unchanged.
                if ((selected.HasValue && selected.Value) || selected == null)
                {
                    IsExpanded = true;
                }
                // Raised on every assignment, including one that leaves the value unchanged.
                OnSelectedChanged();
                OnPropertyChanged(nameof(Selected));
            }
        }

        /// <summary>
        /// Each child must receive its Parent through its own constructor; this list only fills
        /// ChildOverviewImages.
        /// </summary>
        public SelectableSearchImage(ILayer layer, SelectableSearchImage parent = null, List<SelectableSearchImage> childImages = null)
        {
            Layer = layer;
            Parent = parent;
            ChildOverviewImages = new ObservableCollection<SelectableSearchImage>();
            if (childImages != null)
            {
                foreach (var childImage in childImages)
                    ChildOverviewImages.Add(childImage);
            }
            // Derives the initial state from the given children. With no children, the computed
            // null becomes false.
            VerifyCheckState();
        }

        /// <summary>
        /// For example, children true, true give true; true, false give null.
        /// </summary>
        public void VerifyCheckState()
        {
            bool? state = null;
            for (int i = 0; i < this.ChildOverviewImages.Count; ++i)
            {
                bool? current = this.ChildOverviewImages[i].Selected;
                if (i == 0)
                {
                    state = current;
                }
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }
            // Does not push the value back down, which would overwrite the children's individual
            // states.
            this.SetIsChecked(state, false, true);
        }

        private void OnSelectedChanged()
        {
            SelectedChanged?.Invoke(this, EventArgs.Empty);
        }
        private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            // Returning on an unchanged value ends the parent and child recursion.
            if (value == selected)
            {
                return;
            }

            // A node without children cannot be mixed.
            if (this.ChildOverviewImages.Count == 0 && value == null)
            {
                value = false;
            }
            selected = value;

            // Children get the value with updateParent false, so the parent is recomputed once
            // here rather than once per child. A null value is not pushed down.
            if (updateChildren && selected.HasValue)
            {
                foreach (var child in this.ChildOverviewImages)
                    child.SetIsChecked(selected, true, false);
            }

            if (updateParent)
                this.Parent?.VerifyCheckState();

            this.OnPropertyChanged(nameof(Selected));
        }
    }
}
