/*
 * Holds the placement for a new section preview tile set: its center position, its scan rotation,
 * and the section region's width and height. SectionPreviewRegionCalculator computes these values
 * and SectionPreviewTileSetCreator consumes them.
 */
using Rendario.Applications.Perseus.Base.Types;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps.Previews
{
    public class SectionPreviewCreationParameters : ISectionPreviewCreationParameters
    {
        public Position Origin { get; }

        public Angle ScanRotation { get; }

        public Length Width { get; }

        public Length Height { get; }

        public SectionPreviewCreationParameters(Position origin, Angle scanRotation, Length width, Length height)
        {
            Origin = origin;
            ScanRotation = scanRotation;
            Width = width;
            Height = height;
        }
    }
}
