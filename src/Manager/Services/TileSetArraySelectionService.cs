/*
 * Tracks whether the current selection is a tile set array group. It re-evaluates the selected
 * layer each time the selection service reports a change, and raises TileSetArraySelected when the
 * answer flips.
 */
using System;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services
{
    public class TileSetArraySelectionService : ITileSetArraySelectionService
    {
        #region Member Variables

        private readonly IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService;
        private readonly ISelectionService selectionService;
        /// <summary>
        /// Starts false and changes only on selection change events, so a tile set array already
        /// selected at construction is not reflected until the selection changes.
        /// </summary>
        private bool isTileSetArrayCurrentlySelected;

        #endregion

        #region Constructor

        public TileSetArraySelectionService(IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService,
            ISelectionService selectionService)
        {
            this.arrayTomoLayerTypeIdentifierService = arrayTomoLayerTypeIdentifierService;
            this.selectionService = selectionService;
            selectionService.CurrentLayerChanged += SelectionService_CurrentLayerChanged;
        }

        #endregion

        #region Public Members

        public bool IsTileSetArrayCurrentlySelected
        {
            get => isTileSetArrayCurrentlySelected;
            // Raises TileSetArraySelected only when the value actually changes, in either
            // direction. Subscribers are also notified when a tile set array stops being selected,
            // so they should read IsTileSetArrayCurrentlySelected.
            private set
            {
                if (isTileSetArrayCurrentlySelected != value)
                {
                    isTileSetArrayCurrentlySelected = value;
                    TileSetArraySelected?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler TileSetArraySelected;

        #endregion

        #region Event Handlers

        private void SelectionService_CurrentLayerChanged(object sender, EventArgs e)
        {
            IsTileSetArrayCurrentlySelected =
                arrayTomoLayerTypeIdentifierService.GetArrayTomoLayerType(selectionService.CurrentLayer) == ArrayTomoLayerType.TilesetArrayGroup;
        }

        #endregion
    }
}
