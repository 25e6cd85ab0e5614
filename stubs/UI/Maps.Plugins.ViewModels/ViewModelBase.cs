// Stand-in for the host's view-model base class (Maps.Plugins.ViewModels): property change notification and disposal.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Maps.Plugins.ViewModels
{
    /// <summary>Base of the plug-in's view models: raises PropertyChanged (synchronously) and can be disposed.</summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        private bool disposed;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises PropertyChanged for the given property (the caller's name when omitted).</summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                OnDispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>Releases what the view model holds; overrides call the base.</summary>
        protected virtual void OnDispose(bool disposing)
        {
        }
    }
}
