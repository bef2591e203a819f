/*
 * Adapts an action delegate and an optional predicate to ICommand so view models can bind actions
 * to WPF controls.
 */
using System;
using System.Windows.Input;

namespace InstallerBootstrapperApplication
{
    public class RelayCommand : ICommand
    {
        #region Constructors
        /// <summary>
        /// With no predicate the command is always executable.
        /// </summary>
        public RelayCommand(Action<object> execute) : this(execute, null)
        {

        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            m_Execute = execute;
            m_CanExecute = canExecute;
        }

        #endregion

        #region ICommand Members

        /// <summary>
        /// Subscriptions go to CommandManager.RequerySuggested, so WPF re-asks CanExecute on its
        /// own input and focus changes; the class has no way to raise the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return m_CanExecute == null || m_CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            m_Execute(parameter);
        }

        #endregion

        readonly Action<object> m_Execute;
        readonly Predicate<object> m_CanExecute;
    }
}
