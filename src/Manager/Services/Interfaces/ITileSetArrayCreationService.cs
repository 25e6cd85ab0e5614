/*
 * Declares creation of tile set arrays, either with no arguments or from a starting section with
 * origin, size and rotation. It also checks viewer drag data and copies the selected array.
 */
using Rendario.Applications.Perseus.Base.Types;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces
{
    public interface ITileSetArrayCreationService
    {
        void CreateTileSetArray();
        void CreateTileSetArray(IAnnotationLayer startingSection, Position origin, Length width, Length height, Angle rotationAngle, bool limitSize = false);
        bool DragDataIsValidForCreation(ViewerDragData dragData);
        IAnnotationLayer GetSectionThatContainsSelection(ViewerDragData data);
        void CopySelectedTileSetArray();
    }
}
