/*
 * Supplies a "RESULTS" edit panel for layer groups, exported through MEF as an
 * IGroupLayerEditControl. CanServe decides which groups the panel applies to. Control builds the
 * view and its view model once, then reuses them.
 */
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Controls;
using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;


namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Plugin
{
    [Export(typeof(IGroupLayerEditControl))]
    public class TileSetArrayResultsControlPlugin : IGroupLayerEditControl
    {
        /// <summary>
        /// Looked up from the service locator on every access rather than stored. If the lookup
        /// returns null, CanServe yields false.
        /// </summary>
        private IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService => Manager.ServiceLocator.ATServices.GetService<IArrayTomoLayerTypeIdentifierService>();


        /// <summary>
        /// Caches the single panel, so repeated reads of Control share one view and one view model.
        /// </summary>
        private Control control;
        #region IPluginDescriptor

        public Guid PluginGuid => PluginGuidHolder.Guid;

        #endregion

        #region ILayerEditHeader

        // Built when the host first asks for it: its view model needs the services the plug-in registers once active.
        public Control Control => control ?? (control = new TileSetArrayResultsControl()
            {
                DataContext = new StitchAllViewModel()
            });

        public string Header => "RESULTS";

        public int RequestedPositionInUi => 100;

        #endregion

        #region IGroupLayerEditControl


        public bool CanServe(ILayerGroup item)
        {
            // Both tests must pass: the group carries this plug-in's GUID, and the service
            // classifies it as TilesetArrayGroup. A null service result never equals
            // TilesetArrayGroup, so the second test fails.
            return (item.PluginGuid == PluginGuid && arrayTomoLayerTypeIdentifierService?.GetArrayTomoLayerType(item) ==
                   ArrayTomoLayerType.TilesetArrayGroup);
        }
        #endregion
    }
}
