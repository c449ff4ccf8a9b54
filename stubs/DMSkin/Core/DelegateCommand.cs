// Stand-in for the DMSkin UI library's command: only what Wallpaper.Maker calls.
using System;
using System.Windows.Input;

namespace DMSkin.Core
{
    /// <summary>
    /// A command that runs a delegate and can always execute.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> execute;

        /// <summary>
        /// Makes a command that runs <paramref name="execute"/> with the command parameter.
        /// </summary>
        public DelegateCommand(Action<object> execute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        /// <summary>Never raised: the command can always execute.</summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        /// <inheritdoc />
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <inheritdoc />
        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
