using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps;
using Maps.Plugins.Interfaces;
using Maps.Plugins.ViewModels;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels.Workflow
{
    /// <summary>
    /// View model that supports creating array tomography tilesets for multiple sections.
    /// </summary>
    public class CreateTileSetsViewModel : ViewModelBase
    {
        /// <summary>
        /// All state comes from this step; the view model stores none of its own.
        /// </summary>
        private CreateTileSetArraysStep step;

        /// <summary>
        /// Command that creates a new set of ANY tilesets (but as many as there are tileset arrays) for each new section it finds.
        /// </summary>
        public IMapsAsyncCommand CreateTileSetPerSectionCommand { get; set; }

        /// <summary>
        /// Whether the tilesets for a particular section have been created.
        /// </summary>
        public bool TileSetsCreated
        {
            get
            {
                // Refreshed through the step's CompletedChanged event, because the view model
                // keeps no copy of this value.
                return this.step.IsCompleted;
            }
        }

        /// <summary>
        /// whether a tileset can be created for any given section.
        /// </summary>
        public bool CanCreateTileSets
        {
            get
            {
                return this.step.CanCreateTileSets;
            }
        }

        public TileSetArrayControlViewModel TileSetArrayControlViewModel { get; }

        public CreateTileSetsViewModel(CreateTileSetArraysStep step, TileSetArrayControlViewModel tileSetArrayControlViewModel)
        {
            this.step = step;
            this.TileSetArrayControlViewModel = tileSetArrayControlViewModel;

            // Both properties only forward to the step, so its events are raised again as property
            // notifications to keep bindings current.
            this.step.CompletedChanged += (sender, args) =>
            {
                this.OnPropertyChanged(nameof(TileSetsCreated));
            };

            this.step.CanCreateTileSetsChanged += (sender, args) =>
            {
                this.OnPropertyChanged(nameof(CanCreateTileSets));
            };

            this.CreateTileSetPerSectionCommand = new MapsAsyncCommand(_ =>
            {
                // The command keeps no result. Completion and availability come back through the
                // step's events.
                this.step.CreateTileSetPerSection();
            }, "CreateTileSetPerSectionCommand");
        }
    }
}
