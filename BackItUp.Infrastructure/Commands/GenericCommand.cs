using System;
using System.Windows.Input;

namespace BackItUp.Infrastructure
{
    /// <summary>
    /// A command made of two callbacks; WPF asks it again whenever it re-queries its commands.
    /// </summary>
    public class GenericCommand : ICommand
    {
        public Func<object, bool> CanExecuteCallback { get; set; }

        public Action<object> ExecuteCallback { get; set; }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return CanExecuteCallback(parameter);
        }

        public void Execute(object parameter)
        {
            ExecuteCallback(parameter);
        }
    }
}
