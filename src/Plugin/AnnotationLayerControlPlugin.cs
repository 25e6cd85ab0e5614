/*
 * Exposes a supplied WPF control and header as an annotation-layer editor. It claims only layers
 * whose plugin GUID equals this plugin's GUID, and asks for the fixed UI position 10.
 */
using System.Windows.Controls;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Controls;
using System;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Plugin
{
    public class AnnotationLayerControlPlugin : IAnnotationLayerEditControl
    {
        public Guid PluginGuid { get { return PluginGuidHolder.Guid; } }
        public Control Control { get; private set; }

        /// <summary>
        /// Throws NullReferenceException when item is null.
        /// </summary>
        public bool CanServe(IAnnotationLayer item)
        {
            return item.PluginGuid == PluginGuid;
        }

        public AnnotationLayerControlPlugin(string header, Control control)
        {
            Header = header;
            Control = control;
        }

        public string Header { get; private set; }
        public int RequestedPositionInUi { get { return 10; } }
    }
}
