// Stand-in for the host's asynchronous command class (Maps.Plugins.ViewModels): starts its work at once when executed.
using System;
using System.Threading.Tasks;
using Maps.Plugins.Interfaces;

namespace Maps.Plugins.ViewModels
{
    /// <summary>
    /// A command whose work is asynchronous. src builds it from Task-returning lambdas (async step methods) and from
    /// plain actions. Execute starts the work at once on the calling thread; ExecuteAsync lets a caller await it.
    /// </summary>
    public class MapsAsyncCommand : IMapsAsyncCommand
    {
        private readonly Func<object, Task> execute;

        public MapsAsyncCommand(Func<object, Task> execute, string name, bool logExecution = true)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            Name = name;
        }

        public MapsAsyncCommand(Action<object> execute, string name, bool logExecution = true)
            : this(ToTask(execute), name, logExecution)
        {
        }

        public string Name { get; }

        /// <summary>The task of the last Execute (null before the first); a test can await it.</summary>
        public Task ExecutionTask { get; private set; }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            ExecutionTask = ExecuteAsync(parameter);
        }

        /// <summary>Runs the work and returns its task.</summary>
        public Task ExecuteAsync(object parameter)
        {
            try
            {
                return execute(parameter) ?? Task.CompletedTask;
            }
            catch (Exception exception)
            {
                var failed = new TaskCompletionSource<object>();
                failed.SetException(exception);
                return failed.Task;
            }
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public override string ToString()
        {
            return Name ?? base.ToString();
        }

        private static Func<object, Task> ToTask(Action<object> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            return parameter =>
            {
                action(parameter);
                return Task.CompletedTask;
            };
        }
    }
}
