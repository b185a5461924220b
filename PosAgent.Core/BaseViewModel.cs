/*
 * Gives view models change notification and gives views two delegate-backed ICommand types to bind
 * to. The commands never notice changes in their predicate's inputs on their own, so the owner
 * must call RaiseCanExecuteChanged for bound controls to query CanExecute again.
 */
using System;
using System.Windows.Input;

namespace PosAgent.Core
{
    /// <summary>
    /// Raises PropertyChanged with the name given, or the calling member's name when none is given;
    /// nothing is raised when no handler is attached.
    /// </summary>
    public class BaseViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Ignores the command parameter in both CanExecute and Execute.
    /// </summary>
    public class RelayCommand : System.Windows.Input.ICommand
    {
        private readonly System.Action _execute;
        private readonly System.Func<bool> _canExecute;

        public RelayCommand(System.Action execute, System.Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// With no predicate the command is always enabled.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute?.Invoke() ?? true;

        public void Execute(object parameter) => _execute();

        public event System.EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, System.EventArgs.Empty);
        }
    }


    public class RelayCommand<T> : System.Windows.Input.ICommand
    {
        private readonly System.Action<T> _execute;
        private readonly System.Func<T, bool> _canExecute;

        public RelayCommand(System.Action<T> execute, System.Func<T, bool> canExecute = null)
        {
            // Unlike the parameterless command, this one rejects a null action at construction.
            _execute = execute ?? throw new System.ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// A parameter that is not a T, including null, is checked as default(T); e.g. for T of
        /// int, a string parameter is evaluated as 0.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            if (_canExecute == null)
                return true;

            // parameter가 T 타입일 때만 평가
            if (parameter is T t)
                return _canExecute(t);

            // parameter가 T 타입이 아니면 default(T)로 평가
            return _canExecute(default);
        }

        public void Execute(object parameter)
        {
            // A mismatched or null parameter makes Execute do nothing, even when CanExecute
            // returned true for default(T).
            if (parameter is T t)
                _execute(t);
        }

        public event System.EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
