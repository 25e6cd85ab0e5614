// Stand-in for the host's view lookup (Maps.Plugins.Services.UI): remembers which view each view model type is shown with.
// It holds the view factories as Func<object> and never creates a view by itself, so it runs under Mono.
using System;
using System.Collections.Generic;
using Maps.Plugins.Interfaces.Services.ViewLookupService;

namespace Maps.Plugins.Services.UI
{
    /// <summary>An in-memory map from view model type to view factory.</summary>
    public class InMemoryViewLookupService : IViewLookupService
    {
        private readonly Dictionary<Type, Func<object>> views = new Dictionary<Type, Func<object>>();

        public void RegisterView<TViewModel>(Func<object> createView)
        {
            views[typeof(TViewModel)] = createView ?? throw new ArgumentNullException(nameof(createView));
        }
    }
}
