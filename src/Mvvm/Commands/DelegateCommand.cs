using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace Mvvm.Commands
{
    /// <summary>
    /// Command running an action when its condition allows. Unless automatic requery is turned
    /// off, WPF asks the condition again whenever it re-evaluates its commands. The engine raises
    /// its events on its own thread, so a raise from there is handed to the creating thread.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;
        private readonly bool _isAutomaticRequeryDisabled;
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        private event EventHandler RaisedCanExecuteChanged;

        public DelegateCommand(Action execute) : this(execute, null, false)
        {
        }

        public DelegateCommand(Action execute, Func<bool> canExecute, bool isAutomaticRequeryDisabled)
        {
            _execute = execute;
            _canExecute = canExecute;
            _isAutomaticRequeryDisabled = isAutomaticRequeryDisabled;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (!_isAutomaticRequeryDisabled)
                    CommandManager.RequerySuggested += value;
                RaisedCanExecuteChanged += value;
            }
            remove
            {
                if (!_isAutomaticRequeryDisabled)
                    CommandManager.RequerySuggested -= value;
                RaisedCanExecuteChanged -= value;
            }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }

        public void RaiseCanExecuteChanged()
        {
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.BeginInvoke(new Action(RaiseCanExecuteChanged));
                return;
            }

            RaisedCanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
