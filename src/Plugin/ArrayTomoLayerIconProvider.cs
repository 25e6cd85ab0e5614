/*
 * Supplies a layer icon for array-tomography section layers. The constructor loads one image from
 * the application resources. GetIconControl wraps that image in a new control only for layers that
 * the type-identifier service reports as coming from array tomography and of Section type. The
 * status icon is always null.
 */
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Plugin
{
    public class ArrayTomoLayerIconProvider : ILayerIconProvider
    {
        private readonly IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService;
        private readonly ImageSource SectionIconTemplate;
        public ArrayTomoLayerIconProvider(IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService)
        {
            this.arrayTomoLayerTypeIdentifierService = arrayTomoLayerTypeIdentifierService;
            // Looked up once by key through Application.Current. FindResource throws if the key is
            // absent, and the cast gives null if the resource is not an ImageSource.
            SectionIconTemplate = Application.Current.FindResource("maps.edit.options.single.img") as ImageSource;
        }

        public Control GetIconControl(ILayer layer)
        {
            if (arrayTomoLayerTypeIdentifierService.IsLayerFromArrayTomo(layer) && arrayTomoLayerTypeIdentifierService.GetArrayTomoLayerType(layer) == ArrayTomoLayerType.Section)
            {
                // A new control is built on each call, because a WPF element can have only one
                // visual parent; the ImageSource itself is shared.
                return new ContentControl()
                {
                    Content = new Image()
                    {
                        Source = SectionIconTemplate
                    }
                };
            }
            // Null means this provider adds no icon for the layer.
            return null;
        }

        public Control GetStatusIconControl(ILayer layer)
        {
            return null;
        }

        public event EventHandler<LayerEventArgs> StatusIconChanged;
    }
}
