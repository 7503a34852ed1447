// Replaces FreshMvvm's FreshAwaitCommand: a command that stays disabled until its handler completes
// the TaskCompletionSource it is given, which guards against double taps.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace FreshMvvm
{
    public class FreshAwaitCommand : ICommand
    {
        private readonly Action<object, TaskCompletionSource<bool>> _execute;
        private bool _inProgress;

        public event EventHandler CanExecuteChanged;

        public FreshAwaitCommand(Action<object, TaskCompletionSource<bool>> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public bool CanExecute(object parameter)
        {
            return !_inProgress;
        }

        public async void Execute(object parameter)
        {
            if (_inProgress)
            {
                return;
            }
            SetInProgress(true);
            try
            {
                var tcs = new TaskCompletionSource<bool>();
                _execute(parameter, tcs);
                await tcs.Task;
            }
            finally
            {
                SetInProgress(false);
            }
        }

        private void SetInProgress(bool value)
        {
            _inProgress = value;
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
