// Stand-in for the host's command interface (Maps.Plugins.Interfaces): an ICommand whose CanExecute can be re-queried.
using System.Windows.Input;

namespace Maps.Plugins.Interfaces
{
    /// <summary>A command bound by the views; the view model tells it when CanExecute may have changed.</summary>
    public interface IMapsCommand : ICommand
    {
        /// <summary>Raises CanExecuteChanged.</summary>
        void RaiseCanExecuteChanged();
    }
}
