/*
 * Serves as the base for view models that report changes through INotifyPropertyChanged, so WPF
 * bindings refresh when OnPropertyChanged names a property.
 */
using System.ComponentModel;
using System.Diagnostics;

namespace InstallerBootstrapperApplication
{
    public abstract class PropertyNotifyBase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Protected Members

        protected PropertyNotifyBase()
        {
        }

        /// <summary>
        /// Calls are removed from builds without DEBUG defined. The lookup result is discarded, so
        /// an unknown name does not throw here.
        /// </summary>
        [Conditional("DEBUG"), DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            _ = TypeDescriptor.GetProperties(this)[propertyName];
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot leave a null to invoke.
            var handler = PropertyChanged;
            if (handler is not null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        #endregion
    }
}
