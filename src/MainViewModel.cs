using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace InstallerBootstrapperApplication
{
    /// <summary>
    /// Whether this bundle is already installed.
    /// </summary>
    public enum DetectionState
    {
        Absent,
        Present
    }

    /// <summary>
    /// How a related bundle found on the machine compares with this one.
    /// </summary>
    public enum UpgradeDetectionState
    {
        None,
        Older,
        Newer
    }

    /// <summary>
    /// Where the installation stands.
    /// </summary>
    public enum InstallationState
    {
        Initializing,
        Waiting,
        Applying,
        Applied,
        Succeeded,
        Failed
    }

    /// <summary>
    /// The state shared by the windows and the view models of one bootstrapper run.
    /// </summary>
    public class MainViewModel : PropertyNotifyBase
    {
        #region Constructor

        /// <summary>
        /// Made by CustomUI.Run once the model exists; the view models made here subscribe to the
        /// engine's events before detection starts.
        /// </summary>
        public MainViewModel()
        {
            m_Dispatcher = Dispatcher.CurrentDispatcher;
            m_InstallState = InstallationState.Initializing;

            m_InstallationViewModel = new InstallationViewModel(this);
            m_UpdateViewModel = new UpdateViewModel(this);
            m_ProgressViewModel = new ProgressViewModel(this);
        }

        #endregion

        #region Properties

        public InstallationViewModel m_InstallationViewModel { get; }

        public UpdateViewModel m_UpdateViewModel { get; }

        public ProgressViewModel m_ProgressViewModel { get; }

        /// <summary>
        /// The dispatcher of the thread that made this model, until a window sets its own.
        /// </summary>
        public Dispatcher m_Dispatcher { get; set; }

        public bool m_DetectionComplete { get; set; }

        public IntPtr ViewWindowHandle { get; set; }

        public InstallationState PreApplyState { get; set; }

        public bool Canceled { get; set; }

        public bool AutoClose { get; set; }

        public DetectionState DetectState
        {
            get { return m_DetectState; }
            set
            {
                if (m_DetectState != value)
                {
                    m_DetectState = value;
                    OnPropertyChanged("DetectState");
                }
            }
        }

        public UpgradeDetectionState UpgradeDetectState
        {
            get { return m_UpgradeDetectState; }
            set
            {
                if (m_UpgradeDetectState != value)
                {
                    m_UpgradeDetectState = value;
                    OnPropertyChanged("UpgradeDetectState");
                }
            }
        }

        public InstallationState InstallState
        {
            get { return m_InstallState; }
            set
            {
                if (m_InstallState != value)
                {
                    m_InstallState = value;
                    OnPropertyChanged("InstallState");
                }
            }
        }

        public ICommand ExitCommand
        {
            get
            {
                if (m_ExitCommand == null)
                {
                    m_ExitCommand = new RelayCommand(param => OnExit());
                }

                return m_ExitCommand;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Ends the bootstrapper application, as the windows' Exit buttons do.
        /// </summary>
        public void OnExit()
        {
            CustomUI.BootstrapperDispatcher.InvokeShutdown();
        }

        /// <summary>
        /// Asks the user, and cancels only on Yes; the engine learns of it at its next progress report.
        /// </summary>
        public void OnCancel()
        {
            if (MessageBoxExResult.Yes == MessageBoxEx.Show("Are you sure you want to cancel?", MessageBoxExButtons.YesNo))
            {
                Canceled = true;
            }
        }

        #endregion

        #region Private Members

        private DetectionState m_DetectState;
        private UpgradeDetectionState m_UpgradeDetectState;
        private InstallationState m_InstallState;
        private ICommand m_ExitCommand;

        #endregion
    }
}
