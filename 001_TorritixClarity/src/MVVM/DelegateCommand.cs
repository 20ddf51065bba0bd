using System;
using System.Windows.Input;

namespace Torritix.Clarity.MVVM
{
    /// <summary>
    /// Command that runs the given action. It can always execute, so CanExecuteChanged never
    /// fires.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;

        public DelegateCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
