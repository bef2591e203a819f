/*
 * Drives the installer's configuration window on top of the bootstrapper engine. It picks an
 * action (install, update, repair or uninstall), trims the tab control to suit that action and the
 * product type, collects the user's choices and passes them to the engine as variables before
 * starting the action. Unless the window is opened for a modify, the constructor starts a
 * one-second timer that waits for detection to finish. InitializeUI then resolves the mode,
 * removes tabs and calls SetupPropertyValues(true) to fill the controls from the registry,
 * licensing lookups and defaults. After that, each control change calls SetupPropertyValues(false)
 * to copy control values back into the m_ fields, and OnActionClicked runs Validate, writes the
 * fields to the engine, replaces this window with a ProgressWindow and calls the view model's
 * repair, uninstall or install handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO;
using System.Collections.Generic;
using Microsoft.Win32;
using WixToolset.Mba.Core;

namespace InstallerBootstrapperApplication
{
    public partial class View : Window
    {

        /// <summary>
        /// Validate casts these values to InstallTabControl.SelectedIndex, so their order has to
        /// match the positions of the tabs left after InitializeUI removes the ones a mode does not
        /// use. For an install, Update, Repair and Uninstall are removed, which leaves Welcome at
        /// 0, Eula at 1, Licensing at 2, Registration at 3 and Directories at 4. Vault admin also
        /// loses Licensing and Registration, so Validate finds the Directories tab by its item.
        /// </summary>
        private enum eTabs { Welcome, Eula, Licensing, Registration, Directories, Other, Update };
        /// <summary>
        /// OnActionClicked sends the numeric position of each value as LICENSE_TYPE: LicenseFile is
        /// sent as "0", NLClient as "1", Trial as "2", Viewer as "3" and NoChange as "4".
        /// Reordering or inserting values changes what the engine receives.
        /// </summary>
        public enum eLicenseModes { LicenseFile, NLClient, Trial, Viewer, NoChange };

        // private data values.
        private string      m_LicenseFilePath;
        /// <summary>
        /// These fields mirror the form's controls. SetupPropertyValues(true) fills them and pushes
        /// them into the controls, and SetupPropertyValues(false) reads them back after each edit.
        /// Validate and OnActionClicked mostly work from these fields rather than from the
        /// controls.
        /// </summary>
        private string      m_Server;
        /// <summary>
        /// Kept as text. Validate checks it only with int.TryParse, and it is passed to the engine
        /// exactly as typed.
        /// </summary>
        private string      m_Port;
        private string      m_Username;
        private string      m_CompanyName;
        /// <summary>
        /// On update this comes from the InstallPath registry value and is shown read-only. On
        /// install it starts at GetProductDefaultInstallFolder(true).
        /// </summary>
        private string      m_InstallPath;
        /// <summary>
        /// During install it is refreshed only for the product type that has a data folder. In
        /// update mode it is read from the DataPath registry value for every product type that
        /// finds a key.
        /// </summary>
        private string      m_DataPath;
        /// <summary>
        /// A reset always clears it, so a driver install needs the check box ticked by hand.
        /// </summary>
        private bool        m_InstallHasp;
        private bool        m_CreateShortcut;
        /// <summary>
        /// Sent as MIGRATE_REGISTRY only for a fresh install. Its reset value follows whether an
        /// older InstallPath was found in the registry.
        /// </summary>
        private bool        m_MigrateRegistry;
        /// <summary>
        /// Sent only on uninstall, and only for the product type that shows the remove-settings
        /// check box.
        /// </summary>
        private bool        m_RemoveProgramSettings;

        /// <summary>
        /// Master switch for the per-extension flags below. OnActionClicked ORs it into each
        /// WANT_*_ASSOC variable, so while it is true every association is sent as True whatever
        /// the individual flags hold.
        /// </summary>
        private bool        m_WantAll;
        /// <summary>
        /// Each of these flags pairs with one check box of the same stem (PcbCheck for this one)
        /// and one WANT_*_ASSOC engine variable. Adding an extension means touching the field, both
        /// directions of SetupPropertyValues, OnFileAssociations and OnActionClicked.
        /// </summary>
        private bool        m_WantPcb;
        private bool        m_WantSch;
        private bool        m_WantPfp;
        private bool        m_WantSsy;
        private bool        m_WantPar;
        private bool        m_WantPtf;
        private bool        m_WantStf;
        private bool        m_WantPpr;
        private bool        m_WantPds;
        private bool        m_WantSds;
        private bool        m_WantSpr;
        private bool        m_WantPat;
        private bool        m_WantBlk;
        private bool        m_WantPal;
        private bool        m_WantPfl;
        private bool        m_WantSsl;
        private bool        m_WantPdl;
        private bool        m_WantSdl;
        private bool        m_WantRff;
        private bool        m_WantGbr;
        private bool        m_WantPcl;
        private bool        m_WantScl;

        /// <summary>
        /// Set by OnLicenseModeChanged from whichever radio button is checked, and reset to
        /// NoChange by SetupPropertyValues(true).
        /// </summary>
        private eLicenseModes     m_LicenseMode;

        public IList<FeatureData> m_Features { get; set; } = new List<FeatureData>();
        /// <summary>
        /// This is also the DataContext. Its ViewWindowHandle is later repointed to the progress
        /// window.
        /// </summary>
        private MainViewModel   m_ViewModel;
        /// <summary>
        /// True only while InitializeUI runs. The change handlers check it so that the control
        /// writes made during setup do not call SetupPropertyValues(false) and overwrite fields
        /// with half-filled control values.
        /// </summary>
        private bool            m_Initialising;

        /// <summary>
        /// The action this window is set up for, worked out once in InitializeUI. It decides which
        /// tabs stay, which branch SetupPropertyValues takes, what Validate checks and which engine
        /// call OnActionClicked makes.
        /// </summary>
        private LaunchAction    m_Mode;
        /// <summary>
        /// Created only when the window is not opened for a modify; otherwise it stays null.
        /// </summary>
        private DispatcherTimer m_Timer;

        // -------------------------------------------------------------------------
        // Constructor
        public View(MainViewModel viewModel, bool fromModify)
        {
            // Set the datacontext for use in the xaml
            DataContext = viewModel;

            // Closes the bootstrapper's splash screen once this window has loaded, so the splash
            // stays up until the window is ready.
            Loaded += (sender, e) => CustomUI.Model.m_Engine.CloseSplashScreen();

            // Ensures that the window handle for the UI is created on the 
            // UI thread to avoid cross threaded exceptions from occuring
            Closed += (sender, e) => this.Dispatcher.InvokeShutdown();

            // Set a dispatcher for the UI thread onto the model
            InitializeComponent();
            // The dispatcher is handed to the view model after InitializeComponent and before the
            // timer below is built, because the timer is bound to m_ViewModel.m_Dispatcher.
            viewModel.m_Dispatcher = Dispatcher;

            // Store the window handle and the view model for later use
            viewModel.ViewWindowHandle = new System.Windows.Interop.WindowInteropHelper(this).EnsureHandle();
            m_ViewModel = viewModel;

            // A modify launch sets up the UI at once. Otherwise, the DispatcherTimer constructor
            // used here starts ticking immediately, and OnDispatcherTimerTick checks every second
            // whether detection is done while the thread keeps pumping messages.
            if (fromModify)
            {
                InitializeUI();
            }
            else
            {
                // Timer allows main thread to sit in a message loop while we wait
                // for detection to complete.
                m_Timer = new DispatcherTimer(
                        TimeSpan.FromSeconds(1.0d),
                        DispatcherPriority.Normal,
                        OnDispatcherTimerTick,
                        m_ViewModel.m_Dispatcher
                        );
            }
        }

        // -------------------------------------------------------------------------
        public void InitializeUI()
        {
            // Set before any control is touched and cleared only at the end, so the change
            // handlers ignore every TextChanged or Checked event raised by the writes below.
            m_Initialising = true;

            // Set the size of the app window, and bring UAC logo on buttons as needed
            ConfigureUAC();

            // Set Titles
            Title = String.Format("{0} {1}", CustomUI.Model.m_Product, CustomUI.Model.m_Version);
            // The title bar uses the full version, while this header uses only the major version.
            // For product P at version V with major version M, they show "P V" and "P Version M".
            InstallerTitle.Text = String.Format("{0} Version {1}", CustomUI.Model.m_Product, CustomUI.Model.m_MajorVersion);

            // Handle cases of raising UI to update a current install
            m_Mode = (CustomUI.Model.m_Command.Action == LaunchAction.Install && m_ViewModel.m_InstallationViewModel.m_UpdateAvailable ? LaunchAction.UpdateReplace : CustomUI.Model.m_Command.Action);

            // If we are asked to modify, make sure we are
            // doing the same one we detected we needed to do
            m_Mode = (m_Mode == LaunchAction.Modify ? CustomUI.Model.m_PlannedAction : m_Mode);

            // By this point the mode is resolved. An Install launch becomes UpdateReplace when the
            // installation view model reports an update, and a Modify launch takes the action
            // stored in m_PlannedAction, so Modify itself never reaches these branches. Each
            // branch removes the tabs its action does not use, which shifts the indexes of the
            // tabs that remain.
            if (m_Mode == LaunchAction.UpdateReplace)
            {
                // Update an existing install. Remove most tabs so they get less
                // information that they can mess up.
                InstallTabControl.Items.Remove(WelcomeTab);
                InstallTabControl.Items.Remove(EulaTab);
                InstallTabControl.Items.Remove(LicenseTab);
                InstallTabControl.Items.Remove(RegistrationTab);
                InstallTabControl.Items.Remove(DirectoriesTab);
                InstallTabControl.Items.Remove(FeaturesTab);
                InstallTabControl.Items.Remove(OtherOptionsTab);
                InstallTabControl.Items.Remove(RepairTab);
                // Of the tabs named in this file, only UpdateTab is left after these removals.
                InstallTabControl.Items.Remove(UninstallTab);

                // Only the label changes per mode. OnActionClicked uses m_Mode, not this text, to
                // pick the engine call.
                ActionBtnLabel.Content = "Update";
                UpdateTextBlock.Text = string.Format("Click Update to update the current installation of {0} to the version contained in this installer.",
                    CustomUI.Model.m_Product);

                // Setup the UI to reflect the configuration we see from the registry
                if (CustomUI.Model.m_ProductType != eProductType.VaultAdmin)
                {
                    // Licensing is initialised before SetupPropertyValues because the update
                    // branch there may read the user and company names through LicenseInterface.
                    // VaultAdmin skips both.
                    LicenseInterface.InitLicensing("Tortenia", "Tortenia");
                }
                // Reads the existing install's paths and shortcut setting from the registry key
                // chosen in SetupPropertyValues. If no key is found, the paths keep their previous
                // values.
                SetupPropertyValues(true);

                // Show folders for update but not allow to be changed
                UpdateInstallFolderTextBox.Text = m_InstallPath;

                // Only the product type with a data folder shows it on the update tab. The others
                // hide the label and text box rather than removing them.
                if (CustomUI.Model.m_ProductType == eProductType.Tortenia)
                {
                    UpdateDataFolderTextBox.Text = m_DataPath;
                }
                else
                {
                    // No data path for NLS or Vault admin
                    UpdateDataFolderLabel.Visibility = Visibility.Hidden;
                    UpdateDataFolderTextBox.Visibility = Visibility.Hidden;
                }

            }
            else if (m_Mode == LaunchAction.Repair)
            {
                // Just show repair UI
                InstallTabControl.Items.Remove(WelcomeTab);
                InstallTabControl.Items.Remove(EulaTab);
                InstallTabControl.Items.Remove(LicenseTab);
                InstallTabControl.Items.Remove(RegistrationTab);
                InstallTabControl.Items.Remove(DirectoriesTab);
                InstallTabControl.Items.Remove(OtherOptionsTab);
                InstallTabControl.Items.Remove(UpdateTab);
                InstallTabControl.Items.Remove(UninstallTab);
                // The features tab is kept on repair only for the product type that has features.
                // SetupPropertyValues then fills its list, keeping each feature's existing Checked
                // state.
                if (CustomUI.Model.m_ProductType != eProductType.Tortenia) // Only this product has features to show on repair
                {
                    InstallTabControl.Items.Remove(FeaturesTab);
                }

                // Setup the UI to reflect the configuration we see from the registry
                SetupPropertyValues(true);

                ActionBtnLabel.Content = "Repair";
                RepairTextBlock.Text = string.Format("Click Repair to repair the current installation of {0}.",
                    CustomUI.Model.m_Product);
            }
            else if (m_Mode == LaunchAction.Uninstall)
            {
                // Just show uninstall UI
                InstallTabControl.Items.Remove(WelcomeTab);
                InstallTabControl.Items.Remove(EulaTab);
                InstallTabControl.Items.Remove(LicenseTab);
                InstallTabControl.Items.Remove(RegistrationTab);
                InstallTabControl.Items.Remove(DirectoriesTab);
                InstallTabControl.Items.Remove(FeaturesTab);
                InstallTabControl.Items.Remove(OtherOptionsTab);
                InstallTabControl.Items.Remove(UpdateTab);
                InstallTabControl.Items.Remove(RepairTab);
                // Only one product type keeps the remove-settings option. Hidden keeps the
                // control's layout space, so the tab does not reflow.
                if(CustomUI.Model.m_ProductType != eProductType.Tortenia) // Only this product has a settings file
                {
                    UninstallProgramSettingsCheck.Visibility = Visibility.Hidden;
                }

                ActionBtnLabel.Content = "Uninstall";
                UninstallTextBlock.Text = string.Format("Click Uninstall to uninstall the current installation of {0}.",
                    CustomUI.Model.m_Product);
            }
            else
            {
				// Initial install, ready for configuration
                InstallTabControl.Items.Remove(UpdateTab);
                // Fresh install: the update, repair and uninstall tabs go, and the product type
                // then decides which configuration tabs and controls stay.
                InstallTabControl.Items.Remove(RepairTab);
                InstallTabControl.Items.Remove(UninstallTab);

                // NLS keeps only the license-file and no-change licensing choices, because its
                // network client, trial and viewer controls are hidden below.
                if(CustomUI.Model.m_ProductType == eProductType.NLS)
                {
                    // NLS has no features to install
                    InstallTabControl.Items.Remove(FeaturesTab);

                    // NLS has no Other Options
                    InstallTabControl.Items.Remove(OtherOptionsTab);

                    // No network client, trial or viewer licensing for NLS
                    NlsRB.Visibility = Visibility.Hidden;
                    ServerLabel.Visibility = Visibility.Hidden;
                    ServerTextBox.Visibility = Visibility.Hidden;
                    PortLabel.Visibility = Visibility.Hidden;
                    PortTextBox.Visibility = Visibility.Hidden;
                    TrialRB.Visibility = Visibility.Hidden;
                    ViewerRB.Visibility = Visibility.Hidden;

                    // No Data path for NLS
                    DataFolderLabel.Visibility = Visibility.Hidden;
                    DataFolderTextBox.Visibility = Visibility.Hidden;
                    BrowseDataBtn.Visibility = Visibility.Hidden;
                }
                else if(CustomUI.Model.m_ProductType == eProductType.VaultAdmin)
                {
                    // No license, registration or other options for vault admin
                    InstallTabControl.Items.Remove(LicenseTab);
                    // With Licensing and Registration gone, the Directories tab moves to a lower
                    // index. This is why Validate looks it up with IndexOf instead of casting
                    // eTabs.Directories.
                    InstallTabControl.Items.Remove(RegistrationTab);
                    InstallTabControl.Items.Remove(OtherOptionsTab);
                    InstallTabControl.Items.Remove(FeaturesTab);

                    // No Data path for Vault Admin
                    DataFolderLabel.Visibility = Visibility.Hidden;
                    DataFolderTextBox.Visibility = Visibility.Hidden;
                    BrowseDataBtn.Visibility = Visibility.Hidden;
                }

                ActionBtnLabel.Content = "Install";

                // Setup the UI to reflect the configuration we see from the registry / system
                if (CustomUI.Model.m_ProductType != eProductType.VaultAdmin)
                {
                    // Must run before SetupPropertyValues(true), which asks LicenseInterface for
                    // the current license path, user name and company name to prefill the
                    // licensing and registration tabs.
                    LicenseInterface.InitLicensing("Tortenia", "Tortenia");
                }
                // Besides filling fields and controls, this call enables MigrateRegistryCheck when
                // an older InstallPath is found. The welcome-text check below depends on that.
                SetupPropertyValues(true);

                // Set Strings for Welcome UI page
                WelcomeTabText.Text = String.Format("Welcome to the {0} Version {1} installer", CustomUI.Model.m_Product, CustomUI.Model.m_Version);

                // If bad registry is available, we can migrate product path information to the new product
                if (MigrateRegistryCheck.IsEnabled == true)
                {
                    // IsEnabled is tested rather than IsChecked, because SetupPropertyValues(true)
                    // uses the enabled state to record whether an old installation was found.
                    WelcomeTabText.Text += "\nDetected previous application installation.";
                }
            }
            // Cleared only after all control writes, so later user edits flow through
            // SetupPropertyValues(false).
            m_Initialising = false;
        }

        // -------------------------------------------------------------------------
        private void OnExitClicked(object sender, RoutedEventArgs e)
        {
            // Shuts down the bootstrapper's dispatcher instead of just closing this window. No
            // engine variables are set and no action starts.
            CustomUI.BootstrapperDispatcher.InvokeShutdown();
        }

        /// <summary>
        /// Validate only reports failures in install mode, so update, repair and uninstall always
        /// go straight on to setting variables and starting the action.
        /// </summary>
        public void OnActionClicked(object sender, RoutedEventArgs e)
        {
            // Check for valid input
            if (Validate() == true)
            {
                // Configure options based on user choices
                if ((m_Mode == LaunchAction.Install || m_Mode == LaunchAction.UpdateReplace) && CustomUI.Model.m_ProductType == eProductType.Tortenia)
                {
                    // Only Tortenia installs and updates reach here. Trial, Viewer and NoChange
                    // send nothing beyond the type.
                    CustomUI.Model.m_Engine.SetVariableString("LICENSE_TYPE", ((int)m_LicenseMode).ToString(), false);
                    // Example: with the network client button checked, LICENSE_TYPE is "1" and
                    // only SERVER_NAME and SERVER_PORT follow. A license file sends "0" plus
                    // LICENSE_FILE_PATH and INSTALL_HASP as "True" or "False", the text that
                    // bool.ToString gives.
                    switch (m_LicenseMode)
                    {
                        case eLicenseModes.LicenseFile:
                        {
                            CustomUI.Model.m_Engine.SetVariableString("LICENSE_FILE_PATH", m_LicenseFilePath, false);
                            CustomUI.Model.m_Engine.SetVariableString("INSTALL_HASP", m_InstallHasp.ToString(), false);
                            break;
                        }
                        case eLicenseModes.NLClient:
                        {
                            CustomUI.Model.m_Engine.SetVariableString("SERVER_NAME", m_Server, false);
                            CustomUI.Model.m_Engine.SetVariableString("SERVER_PORT", m_Port, false);
                            break;
                        }
                    }

                    // Registration and folder values are sent on both install and update. On
                    // update they hold what SetupPropertyValues read from the registry and
                    // LicenseInterface, since those tabs are removed.
                    CustomUI.Model.m_Engine.SetVariableString("USERNAME", m_Username, false);
                    CustomUI.Model.m_Engine.SetVariableString("COMPANY_NAME", m_CompanyName, false);
                    CustomUI.Model.m_Engine.SetVariableString("INSTALL_FOLDER", m_InstallPath, false);
                    CustomUI.Model.m_Engine.SetVariableString("DATA_FOLDER", m_DataPath, false);
                    // The false argument passes each value to the engine unformatted, so booleans
                    // arrive as the literal text "True" or "False".
                    CustomUI.Model.m_Engine.SetVariableString("CREATE_SHORTCUT", m_CreateShortcut.ToString(), false);

                    // Writes the list box entries back into the model's feature table by
                    // FeatureID. The list is filled only for install and repair, so on update this
                    // loop has nothing to copy and the model keeps its existing entries.
                    foreach (FeatureData feature in FeaturesListBox.Items)
                    {
                        CustomUI.Model.m_Features[feature.FeatureID] = feature;
                    }

                    // MIGRATE_REGISTRY and the association variables are set only on a fresh
                    // install. An update leaves whatever those engine variables already held.
                    if (m_Mode == LaunchAction.Install)
                    {
                        // We only migrate registry to brand new installs
                        CustomUI.Model.m_Engine.SetVariableString("MIGRATE_REGISTRY", m_MigrateRegistry.ToString(), false);

                        // We only manipulate file associations to the user for brand new installs
                        CustomUI.Model.m_Engine.SetVariableString("WANT_PCB_ASSOC", (m_WantPcb || m_WantAll).ToString(), false);
                        // Each association is requested when its own flag or m_WantAll is set. For
                        // example, SchCheck cleared with AllCheck ticked still sends
                        // WANT_SCH_ASSOC as True.
                        CustomUI.Model.m_Engine.SetVariableString("WANT_SCH_ASSOC", (m_WantSch || m_WantAll).ToString(), false);
                        CustomUI.Model.m_Engine.SetVariableString("WANT_PFP_ASSOC", (m_WantPfp || m_WantAll).ToString(), false);
                        CustomUI.Model.m_Engine.SetVariableString("WANT_SSY_ASSOC", (m_WantSsy || m_WantAll).ToString(), false);
                        CustomUI.Model.m_Engine.SetVariableString("WANT_PAR_ASSOC", (m_WantPar || m_WantAll).ToString(), false);
                        CustomUI.Model.m_Engine.SetVariableString("WANT_PTF_ASSOC", (m_WantPtf || m_WantAll).ToString(), false);
                        CustomUI.Model.m_Engine.SetVariableString("WANT_STF_ASSOC", (m_WantStf || m_WantAll).ToString(), false);
                        CustomUI.Model.m_Engine.SetVariableString("WANT_PPR_ASSOC", (m_WantPpr || m_WantAll).ToString(), false);
                        CustomUI.Model.m_Engine.SetVariableString("WANT_PDS_ASSOC", (m_WantPds || m_WantAll).ToString(), false);
                        CustomUI.Model.m_Engine.SetVariableString("WANT_SDS_ASSOC", (m_WantSds || m_WantAll).ToString(), false);
                        CustomUI.Model.m_Engine.SetVariableString("WANT_SPR_ASSOC", (m_WantSpr || m_WantAll).ToString(), false);
                        CustomUI.Model.m_Engine.SetVariableString("WANT_PAT_ASSOC", (m_WantPat || m_WantAll).ToString(), false);
                        CustomUI.Model.m_Engine.SetVariableString("WANT_BLK_ASSOC", (m_WantBlk || m_WantAll).ToString(), false);
                        CustomUI.Model.m_Engine.SetVariableString("WANT_PAL_ASSOC", (m_WantPal || m_WantAll).ToString(), false);
                        CustomUI.Model.m_Engine.SetVariableString("WANT_PFL_ASSOC", (m_WantPfl || m_WantAll).ToString(), false);
                        CustomUI.Model.m_Engine.SetVariableString("WANT_SSL_ASSOC", (m_WantSsl || m_WantAll).ToString(), false);
                        CustomUI.Model.m_Engine.SetVariableString("WANT_PDL_ASSOC", (m_WantPdl || m_WantAll).ToString(), false);
                        CustomUI.Model.m_Engine.SetVariableString("WANT_SDL_ASSOC", (m_WantSdl || m_WantAll).ToString(), false);
                        CustomUI.Model.m_Engine.SetVariableString("WANT_RFF_ASSOC", (m_WantRff || m_WantAll).ToString(), false);
                        CustomUI.Model.m_Engine.SetVariableString("WANT_GBR_ASSOC", (m_WantGbr || m_WantAll).ToString(), false);
                        CustomUI.Model.m_Engine.SetVariableString("WANT_PCL_ASSOC", (m_WantPcl || m_WantAll).ToString(), false);
                        CustomUI.Model.m_Engine.SetVariableString("WANT_SCL_ASSOC", (m_WantScl || m_WantAll).ToString(), false);
                    }

                    // SUPPORT_FOLDER_DEFINED is a numeric flag set to 1 alongside SUPPORT_FOLDER,
                    // which is the directory holding the bootstrapper's data file.
                    CustomUI.Model.m_Engine.SetVariableNumeric("SUPPORT_FOLDER_DEFINED", 1);
                    CustomUI.Model.m_Engine.SetVariableString("SUPPORT_FOLDER", CustomUI.Model.m_Manifest.BADataFile.DirectoryName, false);
                }
                else if (m_Mode == LaunchAction.Install && CustomUI.Model.m_ProductType == eProductType.NLS)
                {
                    // An NLS install sends a subset: no server settings because its network-client
                    // choice is hidden, and no data folder, shortcut, features or associations.
                    CustomUI.Model.m_Engine.SetVariableString("LICENSE_TYPE", ((int)m_LicenseMode).ToString(), false);
                    if (m_LicenseMode == eLicenseModes.LicenseFile)
                    {
                        CustomUI.Model.m_Engine.SetVariableString("LICENSE_FILE_PATH", m_LicenseFilePath, false);
                        CustomUI.Model.m_Engine.SetVariableString("INSTALL_HASP", m_InstallHasp.ToString(), false);
                    }

                    CustomUI.Model.m_Engine.SetVariableString("USERNAME", m_Username, false);
                    CustomUI.Model.m_Engine.SetVariableString("COMPANY_NAME", m_CompanyName, false);
                    CustomUI.Model.m_Engine.SetVariableString("INSTALL_FOLDER", m_InstallPath, false);

                    CustomUI.Model.m_Engine.SetVariableNumeric("SUPPORT_FOLDER_DEFINED", 1);
                    CustomUI.Model.m_Engine.SetVariableString("SUPPORT_FOLDER", CustomUI.Model.m_Manifest.BADataFile.DirectoryName, false);
                }
                else if (m_Mode == LaunchAction.Uninstall && CustomUI.Model.m_ProductType == eProductType.Tortenia)
                {
                    // Uninstall sends only this flag, and only for the product type that shows the
                    // remove-settings check box.
                    CustomUI.Model.m_Engine.SetVariableString("REMOVE_PROGRAM_SETTINGS", m_RemoveProgramSettings.ToString(), false);
                }

                // Hide the UI while we do our magic
                Hide();
                // Records the final mode in the model before the action starts, so later readers
                // of m_PlannedAction see UpdateReplace rather than Install when an update was
                // chosen.
                CustomUI.Model.m_PlannedAction = m_Mode;

                // Popup a progress window while we are busy doing the UI thing
                ProgressWindow viewUi = new ProgressWindow(m_ViewModel);
                viewUi.Show();
                // Repoints the view model's window handle to the progress window now that this
                // window is hidden, so code that reads ViewWindowHandle from here on gets the
                // progress window's handle.
                m_ViewModel.ViewWindowHandle = new System.Windows.Interop.WindowInteropHelper(viewUi).EnsureHandle();

                // UpdateReplace falls through to OnInstall along with Install; only repair and
                // uninstall have their own handlers.
                if (m_Mode == LaunchAction.Repair)
                {
                    m_ViewModel.m_InstallationViewModel.OnRepair();
                }
                else if (m_Mode == LaunchAction.Uninstall)
                {
                    m_ViewModel.m_InstallationViewModel.OnUninstall();
                }
                else
                {
                    m_ViewModel.m_InstallationViewModel.OnInstall();
                }
            }
        }

        // -------------------------------------------------------------------------
        private void OnDispatcherTimerTick(object sender, EventArgs e)
        {
            // Poll timer to make sure the main thread eventually
            // detects that all detection is done.
            if (m_ViewModel.m_DetectionComplete == true)
            {
                // Stopped before the UI is built so that no further ticks arrive and InitializeUI
                // runs only once from here.
                m_Timer.Stop();

                // Only the full and passive display modes build and show this window. For any
                // other display mode the window is never initialised or shown.
                if (CustomUI.Model.m_Command.Display == Display.Full ||
                    CustomUI.Model.m_Command.Display == Display.Passive)
                {
                    InitializeUI();
                    CustomUI.ShowUI();
                }
            }
        }

        // -------------------------------------------------------------------------
        private void ConfigureUAC()
        {
            // If the user is not running as admin, add the UAC icon to any buttons that are available
            if (CustomUI.OperatingSystemSupportsUAC == true &&
                CustomUI.UserIsRunningAsAdmin == false)
            {
                // The shield comes from the system icon set and is applied only when UAC applies
                // and the process is not elevated. Otherwise ShieldImage keeps whatever source the
                // XAML gives it.
                ShieldImage.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Shield.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
        }

        // -------------------------------------------------------------------------
		private void SetupPropertyValues(bool Reset)
        {
            // Reset true loads defaults and pushes them into the controls; Reset false reads the
            // controls back into the fields. The install branch handles both directions, while the
            // update branch reloads from the registry either way.
            if (m_Mode == LaunchAction.Install)
            {
                // Detect old installation so we can migrate the registry
                if(Reset == true)
                {
                    // Example: for product name P, the first lookup is HKLM\SOFTWARE\P\P and the
                    // second is SOFTWARE\Wow6432Node\P\P. The first non-empty InstallPath found
                    // enables the migrate check box.
                    string path = "";

                    RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + CustomUI.Model.m_Product + "\\" + CustomUI.Model.m_Product, false);
                    if (key != null)
                    {
                        path = (string)key.GetValue("InstallPath", "");
                        key.Close();
                    }

                    // Sometimes 32 bit and 64 bit installers do a different job
                    // and the 32 but version may move the old 32 bit data to the wrong place.
                    // To be safe, we will get the installer from the Wow6432Node of the registry
                    // so that we are sure to migrate it no matter what.
                    if (path == string.Empty)
                    {
                        key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\" + CustomUI.Model.m_Product + "\\" + CustomUI.Model.m_Product, false);
                        if (key != null)
                        {
                            path = (string)key.GetValue("InstallPath", "");
                            key.Close();
                        }
                    }

                    // Did we find it?
                    if (path != string.Empty)
                    {
                        MigrateRegistryCheck.IsEnabled = true;
                    }
                    else
                    {
                        MigrateRegistryCheck.IsEnabled = false;
                    }
                }

                // Set options if Reset was indicated.
                if (Reset == true)
                {
                    // Get the EULA from the installer and load it in the rich text control
                    try
                    {
                        // SelectAll followed by Selection.Load replaces the whole document with
                        // the RTF file's content. The file is expected as eula.rtf next to the
                        // bootstrapper data file.
                        EulaRTextbox.SelectAll();
                        Stream stream = File.OpenRead(CustomUI.Model.m_Manifest.BADataFile.DirectoryName + "\\eula.rtf");
                        if (stream != null)
                        {
                            EulaRTextbox.Selection.Load(stream, DataFormats.Rtf);
                            stream.Close();
                        }
                    }
                    catch
                    {
                        // Any failure opening or parsing the file replaces the selected content
                        // with this message instead of stopping setup.
                        EulaRTextbox.Selection.Text = "Could not read EULA file.";
                    }

                    // Collapses the selection to its start and moves the caret there, so the
                    // agreement opens at the top with no highlighted text.
                    EulaRTextbox.Selection.Select(EulaRTextbox.Selection.Start, EulaRTextbox.Selection.Start);
                    EulaRTextbox.CaretPosition = EulaRTextbox.Selection.Start;

                    // Every reset clears acceptance, and Validate refuses an install until the box
                    // is ticked again.
                    AcceptEulaCheck.IsChecked = false;
                }

                if (CustomUI.Model.m_ProductType != eProductType.VaultAdmin)
                {
                    // On reset, the path comes from LicenseInterface.GetLicensePath when that
                    // returns true, and is an empty string otherwise. Without a reset it is read
                    // from the text box.
                    m_LicenseFilePath = (Reset == true ? (LicenseInterface.GetLicensePath(ref m_LicenseFilePath) == true ? m_LicenseFilePath : "") : LicensePathTextBox.Text);
                    m_Server = (Reset == true ? "" : ServerTextBox.Text);
                    // A reset also clears the server name, sets the default port text and leaves
                    // the HASP driver box unticked.
                    m_Port = (Reset == true ? "6140" : PortTextBox.Text);
                    m_InstallHasp = (Reset == true ? false : InstallHaspDriverCheck.IsChecked.Value); // Human must ask for a driver install

                    if (Reset == true)
                    {
                        // A reset always selects No change, so nothing new is sent for licensing
                        // unless the user picks another radio button.
                        m_LicenseMode = eLicenseModes.NoChange;
                        NoChangeRB.IsChecked = true;
                        LicensePathTextBox.Text = m_LicenseFilePath;
                        ServerTextBox.Text = m_Server;
                        PortTextBox.Text = m_Port;
                        InstallHaspDriverCheck.IsChecked = m_InstallHasp;
                    }
                }

                if (CustomUI.Model.m_ProductType != eProductType.VaultAdmin)
                {
                    // User registration info
                    m_Username = (Reset == true ? (LicenseInterface.GetUserName(ref m_Username) == true ? m_Username : Environment.UserName) : UsernameTextBox.Text);
                    // The user name falls back to Environment.UserName when LicenseInterface has
                    // none. The company name falls back to an empty string, which Validate
                    // rejects, so a fresh install without a stored company name needs one typed
                    // in.
                    m_CompanyName = (Reset == true ? (LicenseInterface.GetCompanyName(ref m_CompanyName) == true ? m_CompanyName : "") : CompanyNameTextBox.Text);

                    if (Reset == true)
                    {
                        UsernameTextBox.Text = m_Username;
                        CompanyNameTextBox.Text = m_CompanyName;
                    }
                }

				// Install locations
                m_InstallPath = (Reset == true ? CustomUI.Model.GetProductDefaultInstallFolder(true) : InstallFolderTextBox.Text);
                // The data path is taken only for the product type with a data folder. For the
                // others, m_DataPath keeps its earlier value, and that is what the reset writes
                // into the hidden data folder box.
                if (CustomUI.Model.m_ProductType == eProductType.Tortenia)
                {
                    m_DataPath = (Reset == true ? CustomUI.Model.GetProductDefaultInstallFolder(false) : DataFolderTextBox.Text);
                }
                if (Reset == true)
                {
                    InstallFolderTextBox.Text = m_InstallPath;
                    DataFolderTextBox.Text = m_DataPath;
                }

                if (CustomUI.Model.m_ProductType == eProductType.Tortenia)
                {
                    // Other Options
                    m_CreateShortcut = (Reset == true ? true : CreateShortcutCheck.IsChecked.Value);
                    // On reset, the migrate box is ticked exactly when it was enabled, which is
                    // when an old install path was found above. Afterwards it follows the user's
                    // tick.
                    m_MigrateRegistry = (Reset == true ? MigrateRegistryCheck.IsEnabled : MigrateRegistryCheck.IsChecked.Value);

                    // File association configuration
                    m_WantAll = (Reset == true ? true : AllCheck.IsChecked.Value);
                    // A reset turns on every association. On a read, each flag is its own box OR
                    // m_WantAll, so with AllCheck ticked every flag reads true.
                    m_WantPcb = (Reset == true ? true : (PcbCheck.IsChecked.Value || m_WantAll));
                    m_WantSch = (Reset == true ? true : (SchCheck.IsChecked.Value || m_WantAll));
                    m_WantPfp = (Reset == true ? true : (PfpCheck.IsChecked.Value || m_WantAll));
                    m_WantSsy = (Reset == true ? true : (SsyCheck.IsChecked.Value || m_WantAll));
                    m_WantPar = (Reset == true ? true : (ParCheck.IsChecked.Value || m_WantAll));
                    m_WantPtf = (Reset == true ? true : (PtfCheck.IsChecked.Value || m_WantAll));
                    m_WantStf = (Reset == true ? true : (StfCheck.IsChecked.Value || m_WantAll));
                    m_WantPpr = (Reset == true ? true : (PprCheck.IsChecked.Value || m_WantAll));
                    m_WantPds = (Reset == true ? true : (PdsCheck.IsChecked.Value || m_WantAll));
                    m_WantSds = (Reset == true ? true : (SdsCheck.IsChecked.Value || m_WantAll));
                    m_WantSpr = (Reset == true ? true : (SprCheck.IsChecked.Value || m_WantAll));
                    m_WantPat = (Reset == true ? true : (PatCheck.IsChecked.Value || m_WantAll));
                    m_WantBlk = (Reset == true ? true : (BlkCheck.IsChecked.Value || m_WantAll));
                    m_WantPal = (Reset == true ? true : (PalCheck.IsChecked.Value || m_WantAll));
                    m_WantPfl = (Reset == true ? true : (PflCheck.IsChecked.Value || m_WantAll));
                    m_WantSsl = (Reset == true ? true : (SslCheck.IsChecked.Value || m_WantAll));
                    m_WantPdl = (Reset == true ? true : (PdlCheck.IsChecked.Value || m_WantAll));
                    m_WantSdl = (Reset == true ? true : (SdlCheck.IsChecked.Value || m_WantAll));
                    m_WantRff = (Reset == true ? true : (RffCheck.IsChecked.Value || m_WantAll));
                    m_WantGbr = (Reset == true ? true : (GbrCheck.IsChecked.Value || m_WantAll));
                    m_WantPcl = (Reset == true ? true : (PclCheck.IsChecked.Value || m_WantAll));
                    m_WantScl = (Reset == true ? true : (SclCheck.IsChecked.Value || m_WantAll));

                    // Save to controls if Reset
                    if (Reset == true)
                    {
                        // When called from InitializeUI these writes happen while m_Initialising
                        // is true, so the IsChecked changes do not re-enter SetupPropertyValues.
                        CreateShortcutCheck.IsChecked = m_CreateShortcut;
                        MigrateRegistryCheck.IsChecked = m_MigrateRegistry;

                        AllCheck.IsChecked = m_WantAll;
                        PcbCheck.IsChecked = m_WantPcb;
                        SchCheck.IsChecked = m_WantSch;
                        PfpCheck.IsChecked = m_WantPfp;
                        SsyCheck.IsChecked = m_WantSsy;
                        ParCheck.IsChecked = m_WantPar;
                        PtfCheck.IsChecked = m_WantPtf;
                        StfCheck.IsChecked = m_WantStf;
                        PprCheck.IsChecked = m_WantPpr;
                        PdsCheck.IsChecked = m_WantPds;
                        SdsCheck.IsChecked = m_WantSds;
                        SprCheck.IsChecked = m_WantSpr;
                        PatCheck.IsChecked = m_WantPat;
                        BlkCheck.IsChecked = m_WantBlk;
                        PalCheck.IsChecked = m_WantPal;
                        PflCheck.IsChecked = m_WantPfl;
                        SslCheck.IsChecked = m_WantSsl;
                        PdlCheck.IsChecked = m_WantPdl;
                        SdlCheck.IsChecked = m_WantSdl;
                        RffCheck.IsChecked = m_WantRff;
                        GbrCheck.IsChecked = m_WantGbr;
                        PclCheck.IsChecked = m_WantPcl;
                        SclCheck.IsChecked = m_WantScl;
                    }
                }
            }
            else if (m_Mode == LaunchAction.UpdateReplace)
            {
                // Get current settings from registry
                RegistryKey key = null;

                // Each product type prefers the 64-bit installer key and uses the 32-bit one only
                // when the 64-bit key is null. For any other type the key stays null and no
                // settings are loaded.
                if (CustomUI.Model.m_ProductType == eProductType.Tortenia)
                {
                    key = CustomUI.Model.m_InstallerRegistry64;
                    if (key == null)
                    {
                        key = CustomUI.Model.m_InstallerRegistry32;
                    }
                }
                else if (CustomUI.Model.m_ProductType == eProductType.NLS)
                {
                    key = CustomUI.Model.m_InstallerRegistry64;
                    if (key == null)
                    {
                        key = CustomUI.Model.m_InstallerRegistry32;
                    }
                }
                else if (CustomUI.Model.m_ProductType == eProductType.VaultAdmin)
                {
                    key = CustomUI.Model.m_InstallerRegistry64;
                    if (key == null)
                    {
                        key = CustomUI.Model.m_InstallerRegistry32;
                    }
                }

                if (key != null)
                {
                    // On update, licensing is always left unchanged and the registration names
                    // come from LicenseInterface. Its return values are ignored, so a failed
                    // lookup leaves the previous field values.
                    if (CustomUI.Model.m_ProductType != eProductType.VaultAdmin)
                    {
                        // Licensing
                        m_LicenseMode = eLicenseModes.NoChange;

                        // User registration info
                        LicenseInterface.GetUserName(ref m_Username);
                        LicenseInterface.GetCompanyName(ref m_CompanyName);
                    }

                    // Get install path and data path
                    m_InstallPath = (string)key.GetValue("InstallPath", "");
                    // Missing registry values read as empty strings, which then show as empty
                    // read-only folders on the update tab.
                    m_DataPath = (string)key.GetValue("DataPath", "");

                    string shortcut = (string)key.GetValue("Shortcut", "");
                    // Only the exact text "1" counts as a shortcut. Any other value, including a
                    // missing one, means no shortcut.
                    m_CreateShortcut = (shortcut.CompareTo("1") == 0 ? true : false);
                }
            }
            else if (m_Mode == LaunchAction.Uninstall && CustomUI.Model.m_ProductType == eProductType.Tortenia)
            {
                // Uninstall starts with program settings kept; only Tortenia offers the option.
                m_RemoveProgramSettings = (Reset == true ? false : UninstallProgramSettingsCheck.IsChecked.Value);

                // Save to controls if Reset
                if (Reset == true)
                {
                    // A reset unticks the box, so program settings are kept unless the user ticks
                    // it.
                    UninstallProgramSettingsCheck.IsChecked = m_RemoveProgramSettings;
                }
            }

            // Features that need to be shown in the UI if we see them as installed
            if ((m_Mode == LaunchAction.Install || m_Mode == LaunchAction.Repair) && CustomUI.Model.m_ProductType == eProductType.Tortenia)
            {
                // The list box is filled only on reset, and each reset call appends to
                // FeaturesListBox without clearing it first.
                if (Reset == true)
                {
                    // Get the features that we know about, and load the list box as necessary
                    List<FeatureData> sorted = new List<FeatureData>();
                    foreach (FeatureData feature in CustomUI.Model.m_Features.Values)
                    {
                        // Initial state
                        if (m_Mode == LaunchAction.Install)
                        {
                            // On a fresh install every feature starts selected. On repair each
                            // feature keeps the Checked state already held in the model.
                            feature.Checked = true;
                        }
                        sorted.Add(feature);
                    }

                    // List.Sort uses FeatureData's default comparison, so the display order is
                    // whatever that comparison defines, not the model's enumeration order.
                    sorted.Sort();
                    foreach (FeatureData feature in sorted)
                    {
                        FeaturesListBox.Items.Add(feature);
                    }
                }
            }
        }

		// -------------------------------------------------------------------------
        // Setup UI strings based on target version to install
        private void SetupUIStrings()
        {
            // Repeats the title and welcome text setup from InitializeUI. The migrate note depends
            // on MigrateRegistryCheck's enabled state, so it reflects a found old install only
            // after SetupPropertyValues(true) has run in install mode.
            Title = String.Format("{0} {1}", CustomUI.Model.m_Product, CustomUI.Model.m_Version);
            InstallerTitle.Text = String.Format("{0} Version {1}", CustomUI.Model.m_Product, CustomUI.Model.m_MajorVersion);
            WelcomeTabText.Text = String.Format("Welcome to the {0} Version {1} installer", CustomUI.Model.m_Product, CustomUI.Model.m_Version);

            // If bad registry is available, we can migrate product path information to the new product
            if (MigrateRegistryCheck.IsEnabled == true)
            {
                WelcomeTabText.Text += "\nDetected previous application installation.";
            }
        }

        // -------------------------------------------------------------------------
		private bool Validate()
        {
            // Checks run in tab order, and each later check is skipped once failMessage is set.
            // Only the first problem is reported, and its tab is selected.
            bool retval = true;
            string failMessage = "";
            eTabs failTabPage = eTabs.Welcome;

		    // All checks sit inside the install branch. For any other mode failMessage stays empty
		    // and Validate returns true.
		    if (m_Mode == LaunchAction.Install)
		    {
                // Validate inputs on all tabs
				if (failMessage == string.Empty)
				{
					// Acceptance is read from the control itself, because no field mirrors it.
					if (AcceptEulaCheck.IsChecked.Value != true)
					{
						failMessage = "Please accept the End User License Agreement to continue.";
						failTabPage = eTabs.Eula;
					}
				}

                if (CustomUI.Model.m_ProductType != eProductType.VaultAdmin)
                {
					if (failMessage == string.Empty)
					{
						// The radio buttons are read directly, but the path, server and port come
						// from the fields kept up to date by SetupPropertyValues(false).
						if (LicenseFileRB.IsChecked.Value && !File.Exists(m_LicenseFilePath))
						{
							failMessage = "License file could not be found, please check the path and try again.";
							failTabPage = eTabs.Licensing;
						}
						else
						{
							int portNum;
                            
                            // The network client needs a non-empty server and a port that
                            // int.TryParse accepts. For example, port "61a0" fails, and so does a
                            // number above int.MaxValue. The parsed number itself is not kept.
                            if ((NlsRB.IsChecked.Value && (m_Server == string.Empty || m_Port == string.Empty || !int.TryParse(m_Port, out portNum))))
							{
								failMessage = "NLS configuration is not valid.";
								failTabPage = eTabs.Licensing;
							}
						}
					}
                }

                if (CustomUI.Model.m_ProductType != eProductType.VaultAdmin)
                {
					if (failMessage == string.Empty)
					{
						// Only an empty string fails here; any other text, whitespace included,
						// passes.
						if (m_Username == string.Empty)
						{
							failMessage = "Please enter a valid registration user name.";
							failTabPage = eTabs.Registration;
						}
						else if (m_CompanyName == string.Empty)
						{
							failMessage = "Please enter a valid registration company name.";
							failTabPage = eTabs.Registration;
						}
					}
                }

				if (failMessage == string.Empty)
				{
					// A path fails if it is empty or contains a character from
					// Path.GetInvalidPathChars. Only a path that passes both is then checked by
					// IsInstallPathValid for existing content.
					if (m_InstallPath == string.Empty || 
						(m_InstallPath.IndexOfAny(Path.GetInvalidPathChars()) != -1))
					{
						failMessage = "Install path is not valid, please select a valid path";
						failTabPage = eTabs.Directories;
					}
					else
					{
						if(IsInstallPathValid(m_InstallPath) == false)
						{
							failMessage = "You must specify a new or empty install directory";
							failTabPage = eTabs.Directories;
						}
					}
				}

                // The data folder gets the same two checks, but only for the product type that has
                // a data folder.
                if (failMessage == string.Empty && CustomUI.Model.m_ProductType == eProductType.Tortenia)
                {
                    if (m_DataPath == string.Empty ||
                        (m_DataPath.IndexOfAny(Path.GetInvalidPathChars()) != -1))
                    {
                        failMessage = "Data path is not valid, please select a valid path";
                        failTabPage = eTabs.Directories;
                    }
                    else
                    {
                        if(IsInstallPathValid(m_DataPath) == false)
                        {
                            failMessage = "You must specify a new or empty data directory";
                            failTabPage = eTabs.Directories;
                        }
                    }
                }
            }

            // If anything requires us to fail, pop a message
            if (failMessage != string.Empty)
            {
                MessageBoxEx.Show(failMessage, "Invalid Input");
                // Directories is found with IndexOf because its position depends on which tabs
                // InitializeUI removed. The other failing tabs are cast from eTabs; for example, a
                // missing company name selects index 3.
                InstallTabControl.SelectedIndex = (failTabPage == eTabs.Directories ? InstallTabControl.Items.IndexOf(DirectoriesTab) : (int)failTabPage);
                retval = false;
            }
            
            return retval;
        }

        private void OnControlValueChanged(object sender, TextChangedEventArgs e)
        {
            // Handles TextChanged. Each edit re-reads every control into the fields, while setup's
            // own writes are skipped through m_Initialising.
            if (m_Initialising == false)
            {
                SetupPropertyValues(false);
            }

        }

        private void OnControlValueChanged(object sender, RoutedEventArgs e)
        {
            // The routed-event overload does the same resync for check boxes and other controls
            // that do not raise TextChanged.
            if (m_Initialising == false)
            {
                SetupPropertyValues(false);
            }

        }

        // -------------------------------------------------------------------------
        private void OnBrowseLicensePath(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Title = "Browse License File";
            dialog.Filter = "License File (.lic)|*.lic";
            // Starts the dialog in the current license file's folder when a path is set. With an
            // empty path, InitialDirectory is null and the dialog chooses its own start folder.
            dialog.InitialDirectory = m_LicenseFilePath != string.Empty ? Path.GetDirectoryName(m_LicenseFilePath) : null;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Only an OK result changes the path. The text box is updated as well, so the
                // field and the control stay in step.
                m_LicenseFilePath = dialog.FileName;
                LicensePathTextBox.Text = m_LicenseFilePath;
            }
        }

        // -------------------------------------------------------------------------
        private void OnLicenseModeChanged(object sender, RoutedEventArgs e)
        {
            // Every license control is disabled first, and then only those belonging to the
            // checked mode are re-enabled. Trial, viewer and no change leave all of them disabled.
            DisableLicenseControls();

            // The buttons are tested in order and the first checked one wins. If none is checked,
            // m_LicenseMode keeps its previous value.
            if (LicenseFileRB.IsChecked.Value == true)
            {
                m_LicenseMode = eLicenseModes.LicenseFile;
                LicensePathTextBox.IsEnabled = true;
                BrowseLicenseBtn.IsEnabled = true;
                InstallHaspDriverCheck.IsEnabled = true;
            }
            else if (NlsRB.IsChecked.Value == true)
            {
                m_LicenseMode = eLicenseModes.NLClient;
                ServerTextBox.IsEnabled = true;
                PortTextBox.IsEnabled = true;
            }
            else if (TrialRB.IsChecked.Value == true)
            {
                m_LicenseMode = eLicenseModes.Trial;
            }
            else if (ViewerRB.IsChecked.Value == true)
            {
                m_LicenseMode = eLicenseModes.Viewer;
            }
            else if (NoChangeRB.IsChecked.Value == true)
            {
                m_LicenseMode = eLicenseModes.NoChange;
            }
        }

        // -------------------------------------------------------------------------
        private void DisableLicenseControls()
        {
            LicensePathTextBox.IsEnabled = false;
            BrowseLicenseBtn.IsEnabled = false;
            ServerTextBox.IsEnabled = false;
            PortTextBox.IsEnabled = false;
            InstallHaspDriverCheck.IsEnabled = false;
        }

        // -------------------------------------------------------------------------
        private void OnBrowseInstallFolder(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            // Lets the user create the target folder. Validate still rejects a non-default folder
            // that already exists and has content.
            dialog.ShowNewFolderButton = true;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                m_InstallPath = dialog.SelectedPath;
                InstallFolderTextBox.Text = m_InstallPath;
            }
        }

        // -------------------------------------------------------------------------
        private void OnBrowseDataFolder(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.ShowNewFolderButton = true;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                m_DataPath = dialog.SelectedPath;
                DataFolderTextBox.Text = m_DataPath;
            }
        }

        // -------------------------------------------------------------------------
        private void OnFileAssociations(object sender, RoutedEventArgs e)
        {
            if (m_Initialising == false)
            {
                // The sender's Name, not its reference, decides which path runs, so every check
                // box wired to this handler must keep its XAML name.
                string name = ((CheckBox)sender).Name;

                if (name.CompareTo("AllCheck") == 0)
                {
                    // Ticking or clearing All sets every extension box to the same state.
                    m_WantAll = AllCheck.IsChecked.Value;
                    PcbCheck.IsChecked = m_WantAll;
                    SchCheck.IsChecked = m_WantAll;
                    PfpCheck.IsChecked = m_WantAll;
                    SsyCheck.IsChecked = m_WantAll;
                    ParCheck.IsChecked = m_WantAll;
                    PtfCheck.IsChecked = m_WantAll;
                    StfCheck.IsChecked = m_WantAll;
                    PprCheck.IsChecked = m_WantAll;
                    PdsCheck.IsChecked = m_WantAll;
                    SdsCheck.IsChecked = m_WantAll;
                    SprCheck.IsChecked = m_WantAll;
                    PatCheck.IsChecked = m_WantAll;
                    BlkCheck.IsChecked = m_WantAll;
                    PalCheck.IsChecked = m_WantAll;
                    PflCheck.IsChecked = m_WantAll;
                    SslCheck.IsChecked = m_WantAll;
                    PdlCheck.IsChecked = m_WantAll;
                    SdlCheck.IsChecked = m_WantAll;
                    RffCheck.IsChecked = m_WantAll;
                    GbrCheck.IsChecked = m_WantAll;
                    PclCheck.IsChecked = m_WantAll;
                    SclCheck.IsChecked = m_WantAll;
                }
                else
                {
                    // Changing any single box clears All, so m_WantAll stays true only while All
                    // is ticked and no single box has changed since.
                    m_WantAll = false;
                    AllCheck.IsChecked = false;
                }

                // Resyncs every flag from the boxes. After a single-box change All is false, so
                // each flag then equals its own box.
                SetupPropertyValues(false);
            }
        }

        // -------------------------------------------------------------------------
        // Check if the path selected for install is valid, need to not be the same
        // as either the product or data path default value and not be an already
        // populated folder
        private bool IsInstallPathValid(string path)
        {
            bool retval = true;

            // A path passes if it matches either default folder, does not exist yet, or exists and
            // is empty. For example, an existing non-default folder holding one file fails.
            if (path.CompareTo(CustomUI.Model.GetProductDefaultInstallFolder(true)) != 0
                && path.CompareTo(CustomUI.Model.GetProductDefaultInstallFolder(false)) != 0
                && Directory.Exists(path) == true)
            {
                if (CheckFolderIsEmpty(path) == false)
                {
                    retval = false;
                }
            }

            return retval;
        }

        // -------------------------------------------------------------------------
        // Check if a folder on disk is empty
        private bool CheckFolderIsEmpty(string path)
        {
            // Only the first entry is needed. EnumerateFileSystemEntries yields entries lazily, so
            // MoveNext returning false means no files or subfolders without listing a large
            // folder.
            using (var enumerator = Directory.EnumerateFileSystemEntries(path).GetEnumerator())
            {
                return !enumerator.MoveNext();
            }
        }
    }
}
