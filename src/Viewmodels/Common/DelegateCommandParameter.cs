using System;
using System.Windows.Input;

namespace KneeboardBuilder.Viewmodels.Common
{
    /// <summary>
    /// A command that hands its parameter to the action; the predicate takes no parameter.
    /// CanExecute is asked again on RaiseCanExecuteChanged and whenever WPF suggests a requery.
    /// </summary>
    public class DelegateCommandParameter : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<bool> _canExecute;
        private EventHandler _canExecuteChanged;

        public DelegateCommandParameter(Action<object> execute, Func<bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { _canExecuteChanged += value; CommandManager.RequerySuggested += value; }
            remove { _canExecuteChanged -= value; CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            var handler = _canExecuteChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
