/*
 * Tracks the search for a newer bundle and shows its outcome to the UI. Engine detection events
 * move UpdateState from Initializing through Checking to Current, Available, Failed or Unknown,
 * and the setter re-raises the properties derived from it. CanUpdate also depends on
 * MainViewModel.InstallState, so a change there is passed on as a CanUpdate change. When an update
 * is available, the command plans an UpdateReplace through CustomUI.
 */
using System;
using System.Windows.Input;
using WixToolset.Mba.Core;

namespace InstallerBootstrapperApplication
{
    /// <summary>
    /// Where the search for a newer bundle stands.
    /// </summary>
    public enum UpdateState
    {
        /// <summary>
        /// Set when detection ends without a result being kept, or for an uninstall.
        /// </summary>
        Unknown,
        /// <summary>
        /// Starting value, held until the engine begins update detection.
        /// </summary>
        Initializing,
        Checking,
        Current,
        Available,
        Failed
    }

    public class UpdateViewModel : PropertyNotifyBase
    {
        #region Constructor

        /// <summary>
        /// The handlers attach to the shared bootstrapper here, so this object must exist before
        /// detection starts for the events to reach it.
        /// </summary>
        public UpdateViewModel(MainViewModel mainViewModel)
        {
            m_MainViewModel = mainViewModel;

            CustomUI.Model.m_Bootstrapper.DetectUpdateBegin += new EventHandler<DetectUpdateBeginEventArgs>(DetectUpdateBegin);
            CustomUI.Model.m_Bootstrapper.DetectUpdate += new EventHandler<DetectUpdateEventArgs>(DetectUpdate);
            CustomUI.Model.m_Bootstrapper.DetectUpdateComplete += new EventHandler<DetectUpdateCompleteEventArgs>(DetectUpdateComplete);
            CustomUI.Model.m_Bootstrapper.DetectComplete += new EventHandler<DetectCompleteEventArgs>(DetectComplete);

            m_MainViewModel.PropertyChanged += MainViewModelPropertyChanged;

            m_UpdateState = UpdateState.Initializing;
        }

        private void MainViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (nameof(m_MainViewModel.InstallState) == e.PropertyName)
            {
                OnPropertyChanged(nameof(CanUpdate));
            }
        }

        #endregion

        #region View Support

        public bool CheckingEnabled
        {
            get { return m_UpdateState == UpdateState.Initializing || m_UpdateState == UpdateState.Checking; }
        }

        /// <summary>
        /// Only a settled install state (waiting, succeeded or failed) allows an update; in any
        /// other state this is false even when an update is available.
        /// </summary>
        public bool CanUpdate
        {
            get {
                switch (m_MainViewModel.InstallState)
                {
                    case InstallationState.Waiting:
                    case InstallationState.Succeeded:
                    case InstallationState.Failed:
                        return IsUpdateAvailable;
                }
                return false;
            }
        }

        public void OnUpdate()
        {
            if (CanUpdate)
            {
                CustomUI.Plan(LaunchAction.UpdateReplace);
            }
        }

        public ICommand UpdateCommand
        {
            get
            {
                if (m_UpdateCommand is null)
                {
                    // The command is created once and cached. Its CanExecute reads CanUpdate and
                    // is re-queried through CommandManager.
                    m_UpdateCommand = new RelayCommand((object param) => CustomUI.Plan(LaunchAction.UpdateReplace), (object param) => CanUpdate);
                }
                return m_UpdateCommand;
            }
        }

        public bool IsUpdateAvailable
        {
            get { return m_UpdateState == UpdateState.Available; }
        }

        public UpdateState UpdateState
        {
            get
            {
                return m_UpdateState;
            }

            set
            {
                // Assigning the current value raises no notifications.
                if (m_UpdateState != value)
                {
                    m_UpdateState = value;

                    OnPropertyChanged(nameof(UpdateState));
                    OnPropertyChanged(nameof(CanUpdate));
                    OnPropertyChanged(nameof(CheckingEnabled));
                    OnPropertyChanged(nameof(IsUpdateAvailable));
                }
            }
        }

        public string UpdateVersion
        {
            get
            {
                return m_UpdateVersion;
            }

            set
            {
                if (m_UpdateVersion != value)
                {
                    m_UpdateVersion = value;
                    OnPropertyChanged(nameof(UpdateVersion));
                }
            }
        }

        public string UpdateChanges
        {
            get
            {
                return m_UpdateChanges;
            }

            set
            {
                if (m_UpdateChanges != value)
                {
                    m_UpdateChanges = value;
                    OnPropertyChanged(nameof(UpdateChanges));
                }
            }
        }

        #endregion

        #region Event Handlers

        private void DetectUpdateBegin(object sender, DetectUpdateBeginEventArgs e)
        {
            // Update detection is only turned on when no earlier failure occurred, the action is
            // not Uninstall and the UI is fully displayed; otherwise e.Skip keeps whatever the
            // engine set.
            if (UpdateState.Failed != UpdateState && LaunchAction.Uninstall != CustomUI.Model.m_Command.Action && Display.Full == CustomUI.Model.m_Command.Display)
            {
                UpdateState = UpdateState.Checking;
                e.Skip = false;
            }
        }

        private void DetectUpdate(object sender, DetectUpdateEventArgs e)
        {
            CustomUI.Model.m_Engine.Log(LogLevel.Verbose, string.Format("Potential update v{0} from '{1}'; current version: v{2}", e.Version, e.UpdateLocation, CustomUI.Model.m_Version));

            // For example, an update of 2.1.0 against a current 2.0.0 compares above zero and
            // becomes Available, while an equal or lower version marks the bundle Current.
            if (CustomUI.Model.m_Engine.CompareVersions(e.Version, CustomUI.Model.m_Version) > 0)
            {
                // Registers the update's location, size and hash with the engine for a later
                // UpdateReplace.
                CustomUI.Model.m_Engine.SetUpdate(null, e.UpdateLocation, e.Size, e.HashAlgorithm, e.Hash);

                UpdateVersion = "v" + e.Version.ToString();
                // The release notes are wrapped in an HTML body with automatic overflow so they
                // can be scrolled as a page.
                UpdateChanges = string.Format("<body style='overflow: auto;'>{0}</body>", e.Content);
                UpdateState = UpdateState.Available;
            }
            else
            {
                UpdateState = UpdateState.Current;
            }

            // Only the first update entry the engine reports is considered.
            e.StopProcessingUpdates = true;
        }

        private void DetectUpdateComplete(object sender, DetectUpdateCompleteEventArgs e)
        {
            // A failed status is logged and its error ignored, so a failed update search disables
            // updating without failing the rest of detection.
            if (UpdateState.Failed != UpdateState && !CustomUI.Succeeded(e.Status))
            {
                UpdateState = UpdateState.Failed;

                CustomUI.Model.m_Engine.Log(LogLevel.Verbose, string.Format("Failed to locate an update, status of 0x{0:X8}, updates disabled.", e.Status));

                e.IgnoreError = true;
            }
            else if (!(LaunchAction.Uninstall != CustomUI.Model.m_Command.Action && UpdateState.Initializing != UpdateState) || UpdateState.Checking == UpdateState)
            {
                // Reached when the action is Uninstall, when update detection never began (still
                // Initializing), or when checking produced no DetectUpdate (still Checking). An
                // Available or Current result with any other action is kept.
                UpdateState = UpdateState.Unknown;
            }
        }

        private void DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            // Clears a state still pending if overall detection ends without the update events
            // settling it.
            if (UpdateState == UpdateState.Initializing || UpdateState == UpdateState.Checking)
            {
                UpdateState = UpdateState.Unknown;
            }
        }

        #endregion

        #region Private Members

        MainViewModel m_MainViewModel;

        UpdateState m_UpdateState;

        ICommand m_UpdateCommand;

        string m_UpdateVersion;

        string m_UpdateChanges;

        #endregion
    }
}
