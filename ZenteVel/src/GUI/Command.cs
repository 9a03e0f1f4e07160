using System;
using System.Threading;
using System.Windows.Input;

namespace ZenteVel.GUI
{
    /// <summary>
    /// A command that a view binds to: runs an action, and tells the view when it may be run.
    /// </summary>
    public class Command : ICommand
    {
        private readonly Action _Action;
        private bool _CanExecute;

        /// <summary>
        /// Creates a command that can be run.
        /// </summary>
        public Command(Action Action) : this(Action, true)
        {
        }

        /// <summary>
        /// Creates a command that can be run when CanExecute is true.
        /// </summary>
        public Command(Action Action, bool CanExecute)
        {
            if (Action == null)
            {
                throw new ArgumentNullException("Action");
            }

            _Action = Action;
            _CanExecute = CanExecute;
        }

        /// <summary>
        /// Raised when CanExecute changes.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Gets or sets whether the command may be run; a change raises CanExecuteChanged.
        /// </summary>
        public bool CanExecute
        {
            get { return _CanExecute; }
            set
            {
                if (_CanExecute != value)
                {
                    _CanExecute = value;
                    RaiseCanExecuteChanged();
                }
            }
        }

        private void RaiseCanExecuteChanged()
        {
            // A view listens on the UI thread, so a change made on another thread is posted there.
            SynchronizationContext Context = UiContext.CurrentContext;
            if (Context != null && SynchronizationContext.Current != Context)
            {
                Context.Post(State => CanExecuteChanged?.Invoke(this, EventArgs.Empty), null);
            }
            else
            {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        bool ICommand.CanExecute(object Parameter)
        {
            return _CanExecute;
        }

        void ICommand.Execute(object Parameter)
        {
            _Action();
        }
    }
}
