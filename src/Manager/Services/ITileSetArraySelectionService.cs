using System;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services
{
    /// <summary>
    /// Interface for tileset array selection service
    /// </summary>
    public interface ITileSetArraySelectionService
    {
        /// <summary>
        /// Gets whether the tileset array is currently selected
        /// </summary>
        bool IsTileSetArrayCurrentlySelected { get; }

        /// <summary>
        /// The tileset array selected event
        /// </summary>
        event EventHandler TileSetArraySelected;
    }

}
