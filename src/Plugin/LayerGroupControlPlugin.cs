/*
 * Edit-control plugins for layer groups: the base class pairs a header with a WPF control and
 * serves any group whose PluginGuid matches this plugin's, and the two subclasses narrow that to
 * section groups or tile-set-array groups using the layer type identifier service. All three
 * report the same fixed RequestedPositionInUi.
 */
using System.Windows.Controls;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Controls;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Plugin
{
    using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;

    public class LayerGroupControlPlugin : IGroupLayerEditControl
    {
        /// <summary>
        /// Gets the unique identifier that identifies this plugin.
        /// </summary>
        public System.Guid PluginGuid
        {
            get { return PluginGuidHolder.Guid; }
        }

        /// <summary>
        /// Gets the control that is to be rendered in the plugin UI.
        /// </summary>
        public System.Windows.Controls.Control Control { get; private set; }

        public virtual bool CanServe(ILayerGroup item)
        {
            // Matches on plugin GUID only, so it serves every group created by this plugin
            // regardless of type.
            return item.PluginGuid == PluginGuid;
        }

        /// <summary>
        /// Header and Control are set once here; their setters are private.
        /// </summary>
        public LayerGroupControlPlugin(string header, Control control)
        {
            Header = header;
            Control = control;
        }

        public string Header { get; private set; }

        public int RequestedPositionInUi
        {
            get
            {
                // Fixed value, not overridden by the subclasses.
                return 10;
            }
        }
    }

    public class SectionLayerGroupControlPlugin : LayerGroupControlPlugin
    {
        private readonly IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService;

        public SectionLayerGroupControlPlugin(string header, Control control, IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService)
            : base(header, control)
        {
            this.arrayTomoLayerTypeIdentifierService = arrayTomoLayerTypeIdentifierService;
        }

        public override bool CanServe(ILayerGroup item)
        {
            // The type check runs first and && skips the GUID comparison when it fails; both must
            // hold.
            return this.arrayTomoLayerTypeIdentifierService.GetArrayTomoLayerType(item) == ArrayTomoLayerType.SectionGroup && base.CanServe(item);
        }
    }

    public class TileSetArrayLayerGroupControlPlugin : LayerGroupControlPlugin
    {
        private readonly IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService;

        public TileSetArrayLayerGroupControlPlugin(string header, Control control, IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService)
            : base(header, control)
        {
            this.arrayTomoLayerTypeIdentifierService = arrayTomoLayerTypeIdentifierService;
        }

        public override bool CanServe(ILayerGroup item)
        {
            // Same pattern as the section plugin, but accepting only tile-set-array groups.
            return this.arrayTomoLayerTypeIdentifierService.GetArrayTomoLayerType(item) == ArrayTomoLayerType.TilesetArrayGroup && base.CanServe(item);
        }
    }
}
