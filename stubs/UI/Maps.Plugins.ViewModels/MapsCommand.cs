// Stand-in for the host's command class (Maps.Plugins.ViewModels): runs its action at once when executed.
using System;
using Maps.Plugins.Interfaces;

namespace Maps.Plugins.ViewModels
{
    /// <summary>A command that runs an action, guarded by an optional CanExecute function.</summary>
    public class MapsCommand : IMapsCommand
    {
        private readonly Action<object> execute;
        private readonly Func<bool> canExecute;

        public MapsCommand(Action<object> execute, string name, bool logExecution = true)
            : this(execute, null, name, logExecution)
        {
        }

        /// <param name="execute">The work; it gets the command parameter.</param>
        /// <param name="canExecute">Whether the command can run now; null means always.</param>
        /// <param name="name">The command's name (the host logs it).</param>
        /// <param name="logExecution">Whether the host logs each execution; the stand-in does not log.</param>
        public MapsCommand(Action<object> execute, Func<bool> canExecute, string name, bool logExecution = true)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
            Name = name;
        }

        public string Name { get; }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public override string ToString()
        {
            return Name ?? base.ToString();
        }
    }
}
