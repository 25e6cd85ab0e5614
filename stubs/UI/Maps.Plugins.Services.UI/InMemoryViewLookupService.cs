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

        /// <summary>The view model types that have a view, in no particular order.</summary>
        public ICollection<Type> RegisteredViewModelTypes => views.Keys;

        public void RegisterView<TViewModel>(Func<object> createView)
        {
            views[typeof(TViewModel)] = createView ?? throw new ArgumentNullException(nameof(createView));
        }

        public bool IsRegistered(Type viewModelType)
        {
            return views.ContainsKey(viewModelType);
        }

        /// <summary>Creates the view registered for the view model type (WPF views cannot be created under Mono).</summary>
        public object CreateView(Type viewModelType)
        {
            if (!views.TryGetValue(viewModelType, out var createView))
            {
                throw new InvalidOperationException($"No view is registered for {viewModelType}.");
            }

            return createView();
        }
    }
}
