/*
 * Wraps an annotation layer with a fixed ordering position, reading the layer's Guid and display
 * name from the layer on each access.
 */
using Maps.Plugins.Interfaces;
using System;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels.Workflow
{
    public class OrderedLayerItem
    {
        IAnnotationLayer section;

        public Guid SectionId { get { return section.Guid; } }
        public string Name { get { return section.DisplayName; } }
        public int NewIndex { get; }

        public OrderedLayerItem(IAnnotationLayer section, int index)
        {
            this.section = section;
            this.NewIndex = index;
        }
    }
}
