using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace SolveRex.ViewModel
{
    /// <summary>
    /// Command that runs a delegate. CanExecuteChanged is raised by RaiseCanExecuteChanged, and
    /// also on every WPF requery when the command is created with isAutomaticRequery true.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;
        private readonly bool isAutomaticRequery;
        private EventHandler canExecuteChanged;

        public DelegateCommand(Action execute)
            : this(execute, (Func<bool>)null)
        {
        }

        public DelegateCommand(Action execute, bool isAutomaticRequery)
            : this(p => execute(), null, isAutomaticRequery)
        {
        }

        public DelegateCommand(Action execute, Func<bool> canExecute)
            : this(p => execute(), canExecute == null ? (Func<object, bool>)null : p => canExecute(), false)
        {
        }

        public DelegateCommand(Action<object> execute)
            : this(execute, null, false)
        {
        }

        public DelegateCommand(Action<object> execute, bool isAutomaticRequery)
            : this(execute, null, isAutomaticRequery)
        {
        }

        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute)
            : this(execute, canExecute, false)
        {
        }

        private DelegateCommand(Action<object> execute, Func<object, bool> canExecute, bool isAutomaticRequery)
        {
            this.execute = execute;
            this.canExecute = canExecute;
            this.isAutomaticRequery = isAutomaticRequery;
        }

        /// <summary>
        /// Raised when CanExecute may give another answer.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                this.canExecuteChanged += value;
                if (this.isAutomaticRequery)
                {
                    AddRequery(value);
                }
            }
            remove
            {
                this.canExecuteChanged -= value;
                if (this.isAutomaticRequery)
                {
                    RemoveRequery(value);
                }
            }
        }

        /// <summary>
        /// True when there is no condition or the condition holds.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return this.canExecute == null || this.canExecute(parameter);
        }

        /// <summary>
        /// Runs the command.
        /// </summary>
        public void Execute(object parameter)
        {
            this.execute(parameter);
        }

        /// <summary>
        /// Tells the bound controls to ask CanExecute again.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            this.canExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        // Kept apart, so that only a requerying command loads PresentationCore.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddRequery(EventHandler handler)
        {
            CommandManager.RequerySuggested += handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RemoveRequery(EventHandler handler)
        {
            CommandManager.RequerySuggested -= handler;
        }
    }
}
