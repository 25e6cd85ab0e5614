/*
 * Mirrors an OrderSectionsStep into bindable state. The step's ordered and unordered section lists
 * are copied into observable collections whenever the step reports a change, and its mode requests
 * set the FreeformOrdering and LineOrdering flags along with the step's toolState. Commands
 * forward reset, tool selection and move up or down to the step. The selected ordered row is kept
 * in step both ways: choosing a row tells the step which section to select, and a section selected
 * in the step selects its matching row. Every step event handler does its work through the
 * dispatcher service before it touches collections or properties.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.ViewModels;
using OpenCvSharp;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels.Workflow
{
    /// <summary>
    /// Ordered rows carry a 1-based position, so every call back into the step subtracts one to get
    /// the step's zero-based index.
    /// </summary>
    public class OrderSectionsStepViewModel : ViewModelBase
    {
        #region Constructors

        public OrderSectionsStepViewModel(OrderSectionsStep step, IDispatcherService dispatcherService, IArrayTomoLayerHelper arrayTomoLayerHelper, IDialogService dialogService, IATLoggingService loggingService)
        {
            this.step = step;
            this.dispatcherService = dispatcherService;
            this.arrayTomoLayerHelper = arrayTomoLayerHelper;
            this.dialogService = dialogService;
            this.loggingService = loggingService;

            this.step.OrderedListChanged += OrderedListChanged;
            this.step.UnorderedListChanged += UnorderedListChanged;
            // Default mode clears both ordering flags, so neither tool shows as active, and
            // records the matching tool state on the step.
            this.step.DefaultModeRequested += (sender, args) => { CallOnUIThread(() => { 
                LineOrdering = false;
                FreeformOrdering = false;
                step.toolState = OrderSectionsStep.ToolState.Default;
            }); };
            // The mode handlers set the two flags to opposite values, or both to false for
            // default, so at most one ordering tool is flagged active.
            this.step.FreeformOrderModeRequested += (sender, args) => {
                CallOnUIThread(() =>
                {
                    FreeformOrdering = true;
                    LineOrdering = false;
                    step.toolState = OrderSectionsStep.ToolState.Freeform;
                });
            };
            this.step.LineOrderModeRequested += (sender, args) => {
                CallOnUIThread(() =>
                {
                    FreeformOrdering = false;
                    LineOrdering = true;
                    step.toolState = OrderSectionsStep.ToolState.Line;
                });
            };

            // A section selected in the step is matched to its row by Guid; a section that is not
            // in the ordered list leaves the current selection unchanged.
            this.step.SectionSelected += (object sender, IAnnotationLayer selectedSection) =>
            {
                CallOnUIThread(() =>
                {
                    var match = OrderedList.FirstOrDefault(x => x.SectionId == selectedSection.Guid);
                    if (match != null)
                    {
                        // Writes the field rather than SelectedOrderedListItem, so the selection
                        // is not sent back to the step through SelectCurrentSection; the move
                        // commands are requeried and the change is raised by hand instead.
                        this.selectedOrderedListItem = match;
                        MoveSectionDownCommand.RaiseCanExecuteChanged();
                        MoveSectionUpCommand.RaiseCanExecuteChanged();
                        OnPropertyChanged("SelectedOrderedListItem");
                    }
                });
            };

            ResetOrderCommand = new MapsCommand(_ => step.ResetOrder(), "ResetOrderCommand");
            UseLineOrderToolCommand = new MapsCommand(_ => step.UseLineOrderTool(), "UseLineOrderToolCommand");
            UseFreeformOrderToolCommand = new MapsAsyncCommand(_ => step.UseFreeformOrderTool(), "UseFreeformOrderToolCommand");
            UseDefaultToolCommand = new MapsCommand(_ => step.UseDefaultTool(), "UseDefaultToolCommand");

            // The move commands are enabled by CanMoveDown and CanMoveUp, which are requeried
            // whenever the selected row changes.
            MoveSectionDownCommand = new MapsCommand(_ => MoveSectionDown(), CanMoveDown, "MoveSectionDownCommand");
            MoveSectionUpCommand = new MapsCommand(_ => MoveSectionUp(), CanMoveUp, "MoveSectionDownCommand");

            OrderedList = new ObservableCollection<OrderedLayerItem>();
            UnorderedList = new ObservableCollection<IAnnotationLayer>();
            FreeformOrdering = false;//initialize to match tool default state
            LineOrdering = false;
        }

        #endregion

        #region Public properties

        public ICommand ResetOrderCommand { get; }
        public IMapsCommand MoveSectionDownCommand { get; }
        public IMapsCommand MoveSectionUpCommand { get; }
        public ICommand UseLineOrderToolCommand { get; }
        public IMapsAsyncCommand UseFreeformOrderToolCommand { get; }
        public ICommand UseDefaultToolCommand { get; }

        /// <summary>
        /// These flag setters raise PropertyChanged on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool FreeformOrdering
        {
            get { return freeformOrdering; }
            set
            {
                freeformOrdering = value;
                OnPropertyChanged("FreeformOrdering");
            }
        }

        public bool LineOrdering
        {
            get { return lineOrdering; }
            set
            {
                lineOrdering = value;
                OnPropertyChanged("LineOrdering");
            }
        }

        /// <summary>
        /// Recomputed each time the ordered list is rebuilt; AllSectionsOrdered is recomputed the
        /// same way from the unordered list.
        /// </summary>
        public bool NoSectionsOrdered
        {
            get { return noSectionsOrdered; }
            set
            {
                noSectionsOrdered = value;
                OnPropertyChanged("NoSectionsOrdered");
            }
        }

        public bool AllSectionsOrdered
        {
            get { return allSectionsOrdered; }
            set
            {
                allSectionsOrdered = value;
                OnPropertyChanged("AllSectionsOrdered");
            }
        }

        public OrderedLayerItem SelectedOrderedListItem
        {
            get { return selectedOrderedListItem; }
            set
            {
                // Null is ignored, so clearing or deselecting the bound list keeps the last
                // selected row.
                if(value != null)
                {
                    selectedOrderedListItem = value;
                    // Example: the third row has NewIndex 3, so the step is asked to select the
                    // section at index 2.
                    step.SelectCurrentSection((value.NewIndex - 1));
                    MoveSectionDownCommand.RaiseCanExecuteChanged();
                    MoveSectionUpCommand.RaiseCanExecuteChanged();
                    OnPropertyChanged("SelectedOrderedListItem");
                }
            }
        }

        public ObservableCollection<OrderedLayerItem> OrderedList { get; }
        public ObservableCollection<IAnnotationLayer> UnorderedList { get; }

        public SolidColorBrush DefaultSectionColor
        {
            get { return CreateBrushFromDrawingColor(arrayTomoLayerHelper.DefaultSectionColor); }
        }

        public SolidColorBrush OrderedSectionColor
        {
            get { return CreateBrushFromDrawingColor(step.OrderedSectionColor); }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Example: with the fourth row selected, oldIndex is 3 and the step moves the section at
        /// index 3 up; the row at index 2 is then selected, which also selects that section in the
        /// step through the setter.
        /// </summary>
        private void MoveSectionUp()
        {
            var oldIndex = SelectedOrderedListItem.NewIndex - 1;
            step.MoveSectionUp(oldIndex);
            if (OrderedList.Count > (oldIndex - 1) && OrderedList[oldIndex - 1] != null)
            {
                SelectedOrderedListItem = OrderedList[oldIndex - 1];
            }
        }

        /// <summary>
        /// Same as MoveSectionUp in the other direction: NewIndex 2 gives oldIndex 1, and the row
        /// at index 2 is selected after the move.
        /// </summary>
        private void MoveSectionDown()
        {
            var oldIndex = SelectedOrderedListItem.NewIndex - 1;
            step.MoveSectionDown(oldIndex);
            if (OrderedList.Count > (oldIndex + 1) && OrderedList[oldIndex+1] != null)
            {
                SelectedOrderedListItem = OrderedList[oldIndex + 1];
            }
        }

        /// <summary>
        /// Returns false with no selection, with fewer than two sections in the step's own list
        /// (not the bound copy), or on the first row. For example, NewIndex 1 gives index 0 and
        /// returns false.
        /// </summary>
        private bool CanMoveUp()
        {
            return SelectedOrderedListItem != null && step.OrderedList.Count > 1 && (SelectedOrderedListItem.NewIndex - 1) != 0;
        }

        /// <summary>
        /// Returns false on the last row. For example, with 5 sections, NewIndex 5 gives index 4,
        /// which equals Count - 1.
        /// </summary>
        private bool CanMoveDown()
        {
            return SelectedOrderedListItem != null && step.OrderedList.Count > 1 && (SelectedOrderedListItem.NewIndex - 1) != (step.OrderedList.Count - 1);
        }

        #endregion

        #region eventHandlers

        /// <summary>
        /// Rebuilds the bound list from scratch rather than diffing it, so each step notification
        /// replaces every row. Failures are logged and shown to the user instead of leaving the
        /// event handler.
        /// </summary>
        private void OrderedListChanged(object sender, EventArgs eventArgs)
        {
            CallOnUIThread(() =>
            {
                try
                {
                    OrderedList.Clear();
                    // Positions start at 1; the selection and move code subtracts one to reach the
                    // step's index.
                    int index = 1;
                    foreach (var section in step.OrderedList)
                    {
                        OrderedList.Add(new OrderedLayerItem(section, index));
                        index += 1;
                    }

                    OnPropertyChanged("OrderedList");
                    NoSectionsOrdered = OrderedList.Count == 0;
                }
                catch (System.Exception ex)
                {
                    var message = "Error occurred trying to update the ordered section list.";
                    loggingService.Error(message, ex);
                    dialogService.ShowUnexpectedError(message, ex, true);
                }
            });
        }

        /// <summary>
        /// Same rebuild pattern as the ordered list, but the items are the step's layers
        /// themselves, not wrapped rows.
        /// </summary>
        private void UnorderedListChanged(object sender, EventArgs eventArgs)
        {
            CallOnUIThread(() =>
            {
                try
                {
                    UnorderedList.Clear();
                    foreach (var section in step.UnorderedList)
                    {
                        UnorderedList.Add(section);
                    }

                    OnPropertyChanged("UnorderedList");
                    // True whenever the step's unordered list is empty, including when there are
                    // no sections at all.
                    AllSectionsOrdered = UnorderedList.Count == 0;
                }
                catch (System.Exception ex)
                {
                    var message = "Error occurred trying to update the unordered section list.";
                    loggingService.Error(message, ex);
                    dialogService.ShowUnexpectedError(message, ex, true);
                }
            });
        }

        #endregion

        #region utility

        /// <summary>
        /// Copies the alpha, red, green and blue channels one to one from the System.Drawing colour
        /// into a WPF colour; a new brush is built on every property read.
        /// </summary>
        private SolidColorBrush CreateBrushFromDrawingColor(System.Drawing.Color color)
        {
            return new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        /// <summary>
        /// Every step event handler in this class goes through here, so bound collections and
        /// properties are changed via the dispatcher service rather than directly in the event
        /// callback.
        /// </summary>
        private void CallOnUIThread(Action action)
        {
            dispatcherService.Invoke(action);
        }

        #endregion

        #region local variables

        private OrderSectionsStep step;
        private readonly IArrayTomoLayerHelper arrayTomoLayerHelper;
        private readonly IDispatcherService dispatcherService;
        private readonly IDialogService dialogService;
        private readonly IATLoggingService loggingService;

        private bool freeformOrdering;
        private bool lineOrdering;
        private bool noSectionsOrdered;
        private bool allSectionsOrdered;
        private OrderedLayerItem selectedOrderedListItem;

        #endregion
    }
}
