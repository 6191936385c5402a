using System;
using System.Windows.Input;

namespace Document_Viewer.Commands
{
    /// <summary>
    /// Runs an action when a button or menu item invokes the command; it can always execute.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;

        public RelayCommand(Action execute) : this(_ => execute())
        {
        }

        public RelayCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }

    /// <summary>
    /// A command whose parameter, typically a CommandParameter binding, is handed on as T.
    /// </summary>
    public class RelayCommandGeneric<T> : RelayCommand
    {
        public RelayCommandGeneric(Action<T> execute) : base(parameter => execute((T)parameter))
        {
        }
    }
}
