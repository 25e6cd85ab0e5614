/*
 * Contract for building the array tomography layer tree: sample array groups, tile array groups
 * under a sample array group, preview groups, section layers inside a section group, and tilesets
 * created in or copied into a section. Its events report new section groups, new sample groups and
 * new tilesets. The tileset event uses ATTileSetCreatedEventArgs to link each tileset to its
 * section.
 */
using System;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Rendario.Applications.Perseus.Base.Types;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces
{
    public interface IArrayTomoLayerCreationService
    {
        ILayerGroup CreateTileArrayGroup(ILayerGroup sampleArrayGroup);
        
        ITileLayer CopyTileSetToSection(ILayerGroup parentGroup, IAnnotationLayer section, ITileLayer tileLayerToCopy);
        
        ITileLayer CreateTilesetInSection(ILayerGroup parentGroup, IAnnotationLayer section, Position position, Length width, Length height, Angle rotation, ITileLayerManager tileLayerManager);
        
        IAnnotationLayer CreateSectionLayer(ILayerGroup sectionGroup, Position position, Length width, Length height, Angle scanRotation, Angle stageRotation, IAnnotationManager annotationManager);

        ILayerGroup CreateNewSampleArrayGroup();
        ILayerGroup CreateSectionPreviewLayerGroup();
        ILayerGroup CreateSectionRefinementPreviewGroup();

        event EventHandler<ILayerGroup> SectionGroupCreated;
        event EventHandler<ILayerGroup> SampleGroupCreated;
        event EventHandler<ATTileSetCreatedEventArgs> ArrayTomoTileSetCreated;
    }
}
