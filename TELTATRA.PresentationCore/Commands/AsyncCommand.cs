using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TELTATRA.PresentationCore.Commands
{
    /// <summary>
    /// A command that runs asynchronous work and cannot run again until that work has ended, so a
    /// second click does not save or delete twice.
    /// </summary>
    public class AsyncCommand : ICommand
    {
        private readonly Func<Task> _execute;
        private bool _isRunning;

        public AsyncCommand(Func<Task> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => !_isRunning;

        public async void Execute(object parameter)
        {
            if (_isRunning)
            {
                return;
            }

            SetRunning(true);
            try
            {
                await _execute();
            }
            finally
            {
                SetRunning(false);
            }
        }

        private void SetRunning(bool isRunning)
        {
            _isRunning = isRunning;
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
