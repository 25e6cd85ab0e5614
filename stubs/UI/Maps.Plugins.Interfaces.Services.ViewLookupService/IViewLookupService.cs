// Stand-in for the host's view lookup (Maps.Plugins.Interfaces.Services.ViewLookupService): which view shows a view model.
using System;

namespace Maps.Plugins.Interfaces.Services.ViewLookupService
{
    /// <summary>Maps view model types to the views the host creates to show them (e.g. in a custom dialog).</summary>
    public interface IViewLookupService
    {
        /// <summary>Registers how to create the view for view models of type TViewModel.</summary>
        void RegisterView<TViewModel>(Func<object> createView);
    }
}
