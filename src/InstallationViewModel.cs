using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Windows;
using System.Windows.Input;

namespace InstallerBootstrapperApplication
{
    using System.ComponentModel;
    using WixToolset.Mba.Core;

    /// <summary>
    /// Interaction logic for Install
    /// </summary>
    public class InstallationViewModel : PropertyNotifyBase
    {
        #region Variables

        // Used to keep track of which packages we have retried already.
        private readonly MainViewModel m_MainViewModel;
        /// <summary>
        /// Counts retries per package or container id. ApplyBegin clears it, so the retry limit
        /// applies to each apply pass.
        /// </summary>
        private readonly Dictionary<string, int> m_DownloadRetries;
        private bool m_Downgrade;
        private string m_DowngradeMessage;
        private string m_Message;
        private bool m_SameVersion;
        private ICommand m_InstallCommand;
        private ICommand m_RepairCommand;
        private ICommand m_UninstallCommand;
        private DateTime m_CachePackagesStart;
        private DateTime m_ExecutePackagesStart;

        #endregion Variables

        #region Constructor

        /// <summary>
        /// New instance of the InstallationViewModel class.
        /// </summary>
        public InstallationViewModel(MainViewModel mainViewModel)
        {
            this.m_MainViewModel = mainViewModel;

            this.m_DownloadRetries = new Dictionary<String, int>();

            // Commands and Enabled flags depend on state held in MainViewModel, so changes there
            // are forwarded as this model's change notifications.
            this.m_MainViewModel.PropertyChanged += MainViewModelPropertyChanged;

            m_SameVersion = false;

            // Event handlers for the bootstrapper
            CustomUI.Model.m_Bootstrapper.DetectBegin += new EventHandler<DetectBeginEventArgs>(this.DetectBegin);
            // Handlers are attached in the constructor, so this object must exist before
            // Engine.Detect runs or the early detect events are missed.
            CustomUI.Model.m_Bootstrapper.DetectRelatedBundle += new EventHandler<DetectRelatedBundleEventArgs>(this.DetectRelatedBundle);
            CustomUI.Model.m_Bootstrapper.DetectMsiFeature += new EventHandler<DetectMsiFeatureEventArgs>(this.DetectMsiFeature);
            CustomUI.Model.m_Bootstrapper.DetectComplete += new EventHandler<DetectCompleteEventArgs>(this.DetectComplete);

            CustomUI.Model.m_Bootstrapper.PlanPackageBegin += new EventHandler<PlanPackageBeginEventArgs>(this.PlanPackageBegin);
            CustomUI.Model.m_Bootstrapper.PlanComplete += new EventHandler<PlanCompleteEventArgs>(this.PlanComplete);
            CustomUI.Model.m_Bootstrapper.PlanMsiFeature += new EventHandler<PlanMsiFeatureEventArgs>(this.PlanMsiFeature);
            CustomUI.Model.m_Bootstrapper.ApplyBegin += new EventHandler<ApplyBeginEventArgs>(this.ApplyBegin);
            CustomUI.Model.m_Bootstrapper.CacheAcquireBegin += new EventHandler<CacheAcquireBeginEventArgs>(this.CacheAquireBegin);
            CustomUI.Model.m_Bootstrapper.CacheAcquireResolving += new EventHandler<CacheAcquireResolvingEventArgs>(this.CacheAquireResolving);
            CustomUI.Model.m_Bootstrapper.CacheAcquireComplete += new EventHandler<CacheAcquireCompleteEventArgs>(this.CacheAquireComplete);
            CustomUI.Model.m_Bootstrapper.ExecutePackageBegin += new EventHandler<ExecutePackageBeginEventArgs>(this.ExecutePackageBegin);
            CustomUI.Model.m_Bootstrapper.ExecutePackageComplete += new EventHandler<ExecutePackageCompleteEventArgs>(this.ExecutePackageComplete);
            CustomUI.Model.m_Bootstrapper.Error += new EventHandler<ErrorEventArgs>(this.ExecuteError);
            CustomUI.Model.m_Bootstrapper.ApplyComplete += new EventHandler<ApplyCompleteEventArgs>(this.ApplyComplete);
            CustomUI.Model.m_Bootstrapper.SetUpdateComplete += new EventHandler<SetUpdateCompleteEventArgs>(this.SetUpdateComplete);
        }

        private void MainViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("DetectState" == e.PropertyName ||
                "UpgradeDetectState" == e.PropertyName ||
                "InstallState" == e.PropertyName)
            {
                OnPropertyChanged("RepairEnabled");
                OnPropertyChanged("InstallEnabled");
                OnPropertyChanged("IsComplete");
                OnPropertyChanged("IsSuccessfulCompletion");
                OnPropertyChanged("IsFailedCompletion");
                OnPropertyChanged("UninstallEnabled");
            }
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets the package version
        /// </summary>
        public string m_Version
        {
            get
            {
                // The leading "v" is part of the string that DetectRelatedBundle passes to
                // CompareVersions.
                return "v" + CustomUI.Model.m_Version.ToString();
            }
        }

        /// <summary>
        /// Gets whether an update is available
        /// </summary>
        public bool m_UpdateAvailable
        {
            get
            {
                return (UpgradeDetectionState.Older == m_MainViewModel.UpgradeDetectState);
            }
        }

        /// <summary>
        /// Gets and sets the message.
        /// </summary>
        public string Message
        {
            get { return this.m_Message; }
            set
            {
                if (this.m_Message != value)
                {
                    this.m_Message = value;
                    OnPropertyChanged("Message");
                }
            }
        }

        /// <summary>
        /// Gets and sets whether the user attempted to downgrade.
        /// </summary>
        public bool Downgrade
        {
            get { return this.m_Downgrade; }
            set
            {
                if (this.m_Downgrade != value)
                {
                    this.m_Downgrade = value;
                    OnPropertyChanged("Downgrade");
                }
            }
        }

        /// <summary>
        /// Gets and sets the downgrade message.
        /// </summary>
        public string DowngradeMessage
        {
            get { return this.m_DowngradeMessage; }
            set
            {
                if (this.m_DowngradeMessage != value)
                {
                    this.m_DowngradeMessage = value;
                    OnPropertyChanged("DowngradeMessage");
                }
            }
        }

        /// <summary>
        /// Gets the input command for the exit.
        /// </summary>
        public ICommand ExitCommand
        {
            get { return m_MainViewModel.ExitCommand; }
        }

        /// <summary>
        /// Gets whether the current install state is complete.
        /// </summary>
        public bool IsComplete { get { return IsSuccessfulCompletion || IsFailedCompletion; } }

        /// <summary>
        /// Gets whether the current install state is successful.
        /// </summary>
        public bool IsSuccessfulCompletion { get { return InstallationState.Applied == m_MainViewModel.InstallState; } }

        /// <summary>
        /// Gets whether the current install state is failed.
        /// </summary>
        public bool IsFailedCompletion { get { return InstallationState.Failed == m_MainViewModel?.InstallState; } }

        /// <summary>
        /// Plans the install action.
        /// </summary>
        public void OnInstall()
        {
            // Install is allowed only when nothing is installed, no newer related bundle exists,
            // and no operation has started yet.
            if (DetectionState.Absent == m_MainViewModel.DetectState &&
                UpgradeDetectionState.Newer != m_MainViewModel.UpgradeDetectState &&
                InstallationState.Waiting == m_MainViewModel.InstallState)
            {
                CustomUI.Plan(LaunchAction.Install);
            }
        }

        /// <summary>
        /// Gets the input command for the install.
        /// </summary>
        public ICommand InstallCommand
        {
            get
            {
                if (this.m_InstallCommand == null)
                {
                    // The command is created lazily. Until a binding reads it, InstallEnabled
                    // evaluates the same condition inline.
                    m_InstallCommand = new RelayCommand((param) => CustomUI.Plan(LaunchAction.Install),
                        (param) => DetectionState.Absent == m_MainViewModel.DetectState &&
                        UpgradeDetectionState.Newer != m_MainViewModel.UpgradeDetectState &&
                        InstallationState.Waiting == m_MainViewModel.InstallState);
                }

                return m_InstallCommand;
            }
        }

        /// <summary>
        /// Gets whether the input is enabled for the install.
        /// </summary>
        public bool InstallEnabled
        {
            get
            {
                if (m_InstallCommand != null)
                {
                    return m_InstallCommand.CanExecute(this);
                }
                else
                {
                    return DetectionState.Absent == m_MainViewModel.DetectState &&
                    UpgradeDetectionState.Newer != m_MainViewModel.UpgradeDetectState &&
                    InstallationState.Waiting == m_MainViewModel.InstallState;
                }
            }
        }

        /// <summary>
        /// Plans the repair action.
        /// </summary>
        public void OnRepair()
        {
            if (DetectionState.Present == m_MainViewModel.DetectState &&
                InstallationState.Waiting == m_MainViewModel.InstallState)
            {
                CustomUI.Plan(LaunchAction.Repair);
            }
        }

        /// <summary>
        /// Gets the input command for the repair.
        /// </summary>
        public ICommand RepairCommand
        {
            get
            {
                if (m_RepairCommand == null)
                {
                    m_RepairCommand = new RelayCommand((param) => CustomUI.Plan(LaunchAction.Repair),
                            (param) => DetectionState.Present == m_MainViewModel.DetectState && InstallationState.Waiting == m_MainViewModel.InstallState);
                }

                return m_RepairCommand;
            }
        }

        /// <summary>
        /// Gets whether the input is enabled for the repair.
        /// </summary>
        public bool RepairEnabled
        {
            get
            {
                if (m_RepairCommand != null)
                {
                    return m_RepairCommand.CanExecute(this);
                }
                else
                {
                    return DetectionState.Present == m_MainViewModel.DetectState && InstallationState.Waiting == m_MainViewModel.InstallState;
                }
            }
        }

        /// <summary>
        /// Plans the uninstall action.
        /// </summary>
        public void OnUninstall()
        {
            if (DetectionState.Present == m_MainViewModel.DetectState &&
                InstallationState.Waiting == m_MainViewModel.InstallState)
            {
                CustomUI.Plan(LaunchAction.Uninstall);
            }
        }

        /// <summary>
        /// Gets the input command for the uninstall.
        /// </summary>
        public ICommand UninstallCommand
        {
            get
            {
                if (m_UninstallCommand == null)
                {
                    m_UninstallCommand = new RelayCommand((param) => CustomUI.Plan(LaunchAction.Uninstall),
                        (param) => DetectionState.Present == m_MainViewModel.DetectState && InstallationState.Waiting == m_MainViewModel.InstallState);
                }

                return m_UninstallCommand;
            }
        }

        /// <summary>
        /// Gets whether the input is enabled for the uninstall.
        /// </summary>
        public bool UninstallEnabled
        {
            get
            {
                if (m_UninstallCommand != null)
                {
                    return m_UninstallCommand.CanExecute(this);
                }
                else
                {
                    return DetectionState.Present == m_MainViewModel.DetectState && InstallationState.Waiting == m_MainViewModel.InstallState;
                }
            }
        }

        #endregion Properties

        #region Bootstrapper event handlers.

        /// <summary>
        /// Detect has begun.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">EventArgs for the detect.</param>
        private void DetectBegin(object sender, DetectBeginEventArgs e)
        {
            CustomUI.Model.m_Engine.Log(LogLevel.Verbose, "DetectBegin");

            // A fully registered bundle is already present.
            m_MainViewModel.DetectState = WixToolset.Mba.Core.RegistrationType.Full == e.RegistrationType ? DetectionState.Present : DetectionState.Absent;

            // Clears the previous plan so that ApplyComplete does not see an action from an
            // earlier run.
            CustomUI.Model.m_PlannedAction = LaunchAction.Unknown;
        }

        /// <summary>
        /// A related bundle was detected while starting up the bundle.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">EventArgs for DetectRelatedBundle.</param>
        private void DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            CustomUI.Model.m_Engine.Log(LogLevel.Verbose, "DetectRelatedBundle");

            // Track if any related bundle is newer than the one being installed
            if (RelationType.Upgrade == e.RelationType)
            {
                // A positive result means this bundle is newer than the related one. Older is set
                // only from None, so a Newer already recorded is not overwritten.
                if (0 < CustomUI.Model.m_Engine.CompareVersions(m_Version, e.Version))
                {
                    if (UpgradeDetectionState.None == m_MainViewModel.UpgradeDetectState)
                    {
                        m_MainViewModel.UpgradeDetectState = UpgradeDetectionState.Older;
                    }
                }
                else if (0 == CustomUI.Model.m_Engine.CompareVersions(m_Version, e.Version))
                {
                    // Equal versions set a separate flag and leave UpgradeDetectState untouched;
                    // DetectComplete checks it to refuse reinstalling the same version.
                    m_SameVersion = true;
                }
                else
                {
                    m_MainViewModel.UpgradeDetectState = UpgradeDetectionState.Newer;
                }
            }

            // Checking first avoids adding a duplicate package entry when the same product code is
            // reported more than once.
            if (!CustomUI.Model.m_Manifest.Bundle.Packages.ContainsKey(e.ProductCode))
            {
                // Add the related bundle as a chainable package.
                CustomUI.Model.m_Manifest.Bundle.AddRelatedBundleAsPackage(e);
            }
        }

        /// <summary>
        /// A planned update has completed.
        /// </summary>
        /// <param name="e">Extended SetUpdateEventArgs.</param>
        private void SetUpdateComplete(object sender, SetUpdateCompleteEventArgs e)
        {
            CustomUI.Model.m_Engine.Log(LogLevel.Verbose, "SetUpdateComplete");

            // An empty or null NewPackageId means no update package was set, so nothing is added.
            if (!String.IsNullOrEmpty(e.NewPackageId) && !CustomUI.Model.m_Manifest.Bundle.Packages.ContainsKey(e.NewPackageId))
            {
                // Add the update bundle as a chainable package.
                CustomUI.Model.m_Manifest.Bundle.AddUpdateBundleAsPackage(e);
            }
        }

        /// <summary>
        /// Called when detect package complete event fires.
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="e">Event arguments for the detect complete event.</param>
        private void DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            CustomUI.Model.m_Engine.Log(LogLevel.Verbose, "DetectComplete");
            // Parse arguments
            this.ParseCommandLine();

            m_MainViewModel.InstallState = InstallationState.Waiting;

            // Automatically plan the uninstall action if that was our original intent and we're not resuming
            if (LaunchAction.Uninstall == CustomUI.Model.m_Command.Action && ResumeType.Arp != CustomUI.Model.m_Command.Resume)
            {
                CustomUI.Model.m_Engine.Log(LogLevel.Verbose, "Invoking automatic plan for uninstall");
                CustomUI.Plan(LaunchAction.Uninstall);
            }
            else if (CustomUI.Succeeded(e.Status))
            {

                // If the user tries to downgrade by opening the wrong installer
                if (UpgradeDetectionState.Newer == m_MainViewModel.UpgradeDetectState && (LaunchAction.Install == CustomUI.Model.m_Command.Action || LaunchAction.UpdateReplace == CustomUI.Model.m_Command.Action))
                {
                    // InvokeShutdown ends Dispatcher.Run, so Run exits with whatever m_Result
                    // holds at that point.
                    Downgrade = true;
                    DowngradeMessage = string.Format("There is already a newer version of {0} installed on this machine.", CustomUI.Model.m_Product);
                    MessageBoxEx.Show(DowngradeMessage + "\nThe installer will now close.");
                    CustomUI.BootstrapperDispatcher.InvokeShutdown();
                    return;
                }
                // Older installer detected in this step - prompt user to Upgrade in the UI
                else if (UpgradeDetectionState.Older == m_MainViewModel.UpgradeDetectState)
                {
                    m_MainViewModel.m_UpdateViewModel.UpdateState = UpdateState.Available;
                }
                // Same version already present - a fresh install or update is refused.
                // Other commands continue to let it process.
                else if ((m_SameVersion || DetectionState.Present == m_MainViewModel.DetectState) && (LaunchAction.Install == CustomUI.Model.m_Command.Action || LaunchAction.UpdateReplace == CustomUI.Model.m_Command.Action) )
                {
                    MessageBoxEx.Show(string.Format("You are attempting to install a version of {0} that already exists on the system. If you wish to Repair or Uninstall it, please use Windows Settings and Program/App to mange this", CustomUI.Model.m_Product));
                    CustomUI.BootstrapperDispatcher.InvokeShutdown();
                    return;
                }

                // Check for layout changes, these need to get processed in this event (invoke plan on the engine)
                if (LaunchAction.Layout == CustomUI.Model.m_Command.Action)
                {
                    CustomUI.PlanLayout();
                }
                else if (Display.Full != CustomUI.Model.m_Command.Display)
                {
                    CustomUI.Model.m_Engine.Log(LogLevel.Verbose, "Invoking automatic plan for non-interactive mode.");
                    CustomUI.Plan(CustomUI.Model.m_Command.Action);
                }
            }
            else
            {
                m_MainViewModel.InstallState = InstallationState.Failed;
            }

            // Commands are re-queried on the UI dispatcher because detect events may arrive on
            // another thread.
            m_MainViewModel.m_DetectionComplete = true;
            m_MainViewModel.m_Dispatcher.Invoke(new Action(CommandManager.InvalidateRequerySuggested));
        }

        /// <summary>
        /// A package focused install is starting up.
        /// Used to determine the next step of the bundle.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">EventArgs for the PlanPackageBegin.</param>
        private void PlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
        {
            CustomUI.Model.m_Engine.Log(LogLevel.Verbose, "PlanPackageBegin");
        }

        /// <summary>
        /// Called when plan complete event fires.
        /// The package install logic is included in this event.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments of the plan complete event.</param>
        private void PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            CustomUI.Model.m_Engine.Log(LogLevel.Verbose, "PlanComplete");

            if (CustomUI.Succeeded(e.Status))
            {
                // The state before apply is saved so that a user cancel can restore it;
                // ApplyComplete compares against it.
                m_MainViewModel.PreApplyState = m_MainViewModel.InstallState;

                m_MainViewModel.InstallState = InstallationState.Applying;
                // Apply needs the window handle as the parent for elevation prompts.
                CustomUI.Model.m_Engine.Apply(m_MainViewModel.ViewWindowHandle);
            }
            else
            {
                m_MainViewModel.InstallState = InstallationState.Failed;
            }
        }

        /// <summary>
        /// Called when apply begins.
        /// Resets the download retries.
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="e">Event arguments of the apply begin event.</param>
        private void ApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            CustomUI.Model.m_Engine.Log(LogLevel.Verbose, "ApplyBegin");
            // Reset download retries.
            this.m_DownloadRetries.Clear();
        }

        /// <summary>
        /// Called when cache begins.
        /// Will be used to set the telemetry values for caching.
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="e">Event arguments of the cache begin event.</param>
        private void CacheAquireBegin(object sender, CacheAcquireBeginEventArgs e)
        {
            CustomUI.Model.m_Engine.Log(LogLevel.Verbose, "CacheAquireBegin");
            // One start time is shared by all packages, so timings are correct only if cache
            // acquisitions do not overlap.
            this.m_CachePackagesStart = DateTime.Now;
        }

        private void CacheAquireResolving(object sender, CacheAcquireResolvingEventArgs e)
        {
            CustomUI.Model.m_Engine.Log(LogLevel.Verbose, "CacheAquireResolving");
            // Only packages resolved for download get a retry counter. Local sources never retry.
            if (CacheResolveOperation.Download == e.Action && !this.m_DownloadRetries.ContainsKey(e.PackageOrContainerId))
            {
                // Add new package to retry list.
                m_DownloadRetries.Add(e.PackageOrContainerId, 0);
            }
        }

        /// <summary>
        /// Called when cache complete has fired.
        /// Will be used to show download progress telemetry.
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="e">Event arguments of the cache complete event.</param>
        private void CacheAquireComplete(object sender, CacheAcquireCompleteEventArgs e)
        {
            CustomUI.Model.m_Engine.Log(LogLevel.Verbose, "CacheAquireComplete");
            CustomUI.Model.m_Engine.Log(LogLevel.Verbose, string.Format("CacheAquireComplete result: {0}", e.Status));

            // A null id is logged as an empty string so the telemetry key is still formed.
            this.AddPackageTelemetry("Cache", e.PackageOrContainerId ?? string.Empty, DateTime.Now.Subtract(this.m_CachePackagesStart).TotalMilliseconds, e.Status);

            int retries;
            // Retries happen at most 3 times per package; after that the failure stands. Ids
            // without a counter never retry.
            if (e.Status < 0 &&
                this.m_DownloadRetries.TryGetValue(e.PackageOrContainerId, out retries) &&
                3 > retries)
            {
                m_DownloadRetries[e.PackageOrContainerId] = retries + 1;
                switch (e.Status)
                {
                    // These codes are not retried because retrying cannot change the outcome.
                    case unchecked((int)0x80070002): // File not found.
                    case unchecked((int)0x80070642): // Cancelled by the user.
                    case unchecked((int)0x80072EE7): // Host name could not be resolved.
                        break;
                    default:
                        e.Action = BOOTSTRAPPER_CACHEACQUIRECOMPLETE_ACTION.Retry;
                        break;
                }
            }
        }

        /// <summary>
        /// Called when execute package is about to begin.
        /// Will be used to set the telemetry start time.
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="e">Event arguments of the execute package begin event.</param>
        private void ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            CustomUI.Model.m_Engine.Log(LogLevel.Verbose, "ExecutePackageBegin");
            lock (this)
            {
                // MinValue marks a skipped package, so no execute telemetry is recorded for it.
                this.m_ExecutePackagesStart = e.ShouldExecute ? DateTime.Now : DateTime.MinValue;
            }
        }

        /// <summary>
        /// Called when execute package has completed.
        /// Will be used to show install progress telemetry.
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="e">Event arguments of the execute package complete event.</param>
        private void ExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
            CustomUI.Model.m_Engine.Log(LogLevel.Verbose, "ExecutePackageComplete");
            lock (this)
            {
                // Recording telemetry once and resetting to MinValue stops a second complete event
                // from logging again.
                if (DateTime.MinValue < this.m_ExecutePackagesStart)
                {
                    this.AddPackageTelemetry("Execute", e.PackageId ?? string.Empty, DateTime.Now.Subtract(this.m_ExecutePackagesStart).TotalMilliseconds, e.Status);
                    this.m_ExecutePackagesStart = DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Called when execute error is fired.
        /// Will be used to show the error to the user in case of non-passive install mode.
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="e">Event arguments of the execute error event.</param>
        /// <remarks>See core code for specific MessageBoxOptions, modified here to only allow specific options for this bootstrapper.</remarks>
        private void ExecuteError(object sender, ErrorEventArgs e)
        {
            CustomUI.Model.m_Engine.Log(LogLevel.Verbose, "ExecuteError");

            lock (this)
            {
                if (!m_MainViewModel.Canceled)
                {
                    // An error event with ERROR_CANCELLED is sent when the
                    // cancel button is clicked. We need to clean up if our
                    // install was cancelled, otherwise the next launch goes
                    // into maintenance mode
                    if (InstallationState.Applying == m_MainViewModel.InstallState && 1223 == e.ErrorCode)
                    {
                        m_MainViewModel.InstallState = m_MainViewModel.PreApplyState;
                    }
                    else
                    {
                        Message = e.ErrorMessage;

                        // If the display is full, allow retry errors to pass to the user.
                        if (Display.Full == CustomUI.Model.m_Command.Display)
                        {
                            if (ErrorType.HttpServerAuthentication == e.ErrorType || ErrorType.HttpProxyAuthentication == e.ErrorType)
                            {
                                // Proxy or server authentication errors are retried automatically,
                                // without prompting.
                                e.Result = Result.TryAgain;
                            }
                            else
                            {
                                MessageBoxExResult result = MessageBoxExResult.None;
                                MessageBoxExButtons msgbox = MessageBoxExButtons.OK;
                                // The low 4 bits of UIHint select the button set, and 0 through 5
                                // map here in order. Other values keep OK.
                                switch (e.UIHint & 0xF)
                                {
                                    case 0:
                                        msgbox = MessageBoxExButtons.OK;
                                        break;
                                    case 1:
                                        msgbox = MessageBoxExButtons.OKCancel;
                                        break;
                                    case 2:
                                        msgbox = MessageBoxExButtons.AbortRetryIgnore;
                                        break;
                                    case 3:
                                        msgbox = MessageBoxExButtons.YesNoCancel;
                                        break;
                                    case 4:
                                        msgbox = MessageBoxExButtons.YesNo;
                                        break;
                                    case 5:
                                        msgbox = MessageBoxExButtons.RetryCancel;
                                        break;
                                }

                                // Invoke blocks the engine callback thread until the user answers
                                // on the UI thread.
                                CustomUI.View.Dispatcher.Invoke((Action)(() => result = MessageBoxEx.Show(CustomUI.View, e.ErrorMessage, CustomUI.Model.m_Product, msgbox, MessageBoxImage.Error)));
                                // If the result is unmatching, we should skip. This is likely due to using the cancel button.
                                if ((e.UIHint & 0xF) == (int)msgbox)
                                {
                                    e.Result = (Result)result;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Suppresses typical "An unknown error has occurrred!!!" that would occur from dispatcher shutting down extraction process
                    e.Result = Result.Cancel;
                }
            }
        }

        private void ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            CustomUI.Model.m_Engine.Log(LogLevel.Verbose, "ApplyComplete");
            // The raw status is stored; Run turns it into the process exit code.
            CustomUI.Model.m_Result = e.Status;

            // If the install was not reset by a cancel, set the result from this event.
            if (m_MainViewModel.InstallState != m_MainViewModel.PreApplyState)
                m_MainViewModel.InstallState = (CustomUI.Succeeded(e.Status) ? InstallationState.Applied : InstallationState.Failed);

            // Check the display mode and see if we should automatically close the window.
            if (Display.Full == CustomUI.Model.m_Command.Display)
            {
                // A successful UpdateReplace closes the window even when AutoClose is false.
                if (CustomUI.Succeeded(e.Status) && LaunchAction.UpdateReplace == CustomUI.Model.m_PlannedAction)
                {
                    CustomUI.Model.m_Engine.Log(LogLevel.Verbose, "Automatically closing the window since update successful");
                    CustomUI.BootstrapperDispatcher.BeginInvoke(new Action(CustomUI.View.Close));
                }
                else if (m_MainViewModel.AutoClose)
                    CustomUI.BootstrapperDispatcher.BeginInvoke(new Action(CustomUI.View.Close));
                else
                    m_MainViewModel.m_Dispatcher.Invoke(new Action(CommandManager.InvalidateRequerySuggested));
            }
            else if (Display.Passive == CustomUI.Model.m_Command.Display)
            {
                // For passive mode, close automatically
                CustomUI.Model.m_Engine.Log(LogLevel.Verbose, "Automatically closing the window for non-interactive install");
                CustomUI.BootstrapperDispatcher.BeginInvoke(new Action(CustomUI.View.Close));
            }
            else
            {
                // Close the dispatcher in case of unattended install
                CustomUI.BootstrapperDispatcher.InvokeShutdown();
            }
        }

        /// <summary>
        /// Parses the command line.
        /// </summary>
        private void ParseCommandLine()
        {
            // The arguments are split but not yet used; the loop body is empty.
            string[] args = BootstrapperCommand.ParseCommandLineToArgs(CustomUI.Model.m_Command.CommandLine);

            for (int i = 0; i < args.Length; i++)
            {
            }
        }

        /// <summary>
        /// Helper to add telemetry per package.
        /// </summary>
        /// <param name="prefix">Type of telemetry to add.</param>
        /// <param name="id">Package or Container ID.</param>
        /// <param name="time">Total time of the package execution.</param>
        /// <param name="result">Result value of the operation (0x0 for success).</param>
        private void AddPackageTelemetry(string prefix, string id, double time, int result)
        {
            lock (this)
            {
                string key;
                string val;

                key = String.Format("{0}Time_{1}", prefix, id);
                val = time.ToString();
                // Each call adds two entries: <prefix>Time_<id> in milliseconds and
                // <prefix>Result_<id> in hex. For example Cache, pkg, 1234.5 and -2147024894 give
                // CacheTime_pkg=1234.5 and CacheResult_pkg=0x80070002.
                CustomUI.Model.m_Telemetry.Add(new KeyValuePair<string, string>(key, val));

                key = String.Format("{0}Result_{1}", prefix, id);
                val = "0x" + result.ToString("x");
                CustomUI.Model.m_Telemetry.Add(new KeyValuePair<string, string>(key, val));
            }
        }

        /// <summary>
        /// Detect MsiFeature
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="WixToolset.Mba.Core.DetectMsiFeatureEventArgs"/> instance containing the event data.</param>
        private void DetectMsiFeature(object sender, DetectMsiFeatureEventArgs e)
        {
            CustomUI.Model.m_Engine.Log(LogLevel.Verbose, "DetectMsiFeature");

            if (CustomUI.Model.m_Features.TryGetValue(e.FeatureId, out var feature))
            {
                if (feature.Changable)
                {
                    var state = FeatureState.Local;
                    // A missing registry key or value defaults the feature to Local, which means
                    // checked.
                    using var installer = CustomUI.Model.m_InstallerRegistry64;
                    using var features = installer?.OpenSubKey("Features");
                    if (features != null)
                    {
                        // The stored registry value is cast to FeatureState.
                        state = (FeatureState)features.GetValue(e.FeatureId, FeatureState.Local);
                    }

                    feature.Checked = state == FeatureState.Local;
                }
            }
        }

        /// <summary>
        /// Plan MsiFeature
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="WixToolset.Mba.Core.PlanMsiFeatureEventArgs"/> instance containing the event data.</param>
        private void PlanMsiFeature(object sender, PlanMsiFeatureEventArgs e)
        {
            CustomUI.Model.m_Engine.Log(LogLevel.Verbose, string.Format("PlanMsiFeature: {0}", e.FeatureId));

            // Set install state of msiFeatures based on selections
            if (CustomUI.Model.m_Features.TryGetValue(e.FeatureId, out var feature))
            {
                if (feature.Changable)
                {
                    // Only changeable features follow the user's checkbox; everything else,
                    // including unknown features, is installed locally.
                    e.State = feature.Checked ? FeatureState.Local : FeatureState.Absent;
                }
                else
                {
                    e.State = FeatureState.Local;
                }
            }
            else
            {
                e.State = FeatureState.Local;
            }
        }

        #endregion Bootstrapper event handlers.
    }
}
