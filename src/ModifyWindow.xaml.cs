/*
 * Offers the choice between repairing and uninstalling an existing installation. On Next it
 * records the chosen action on the shared model and hands the same view model to a new View
 * window. The constructor gives the view model this window's dispatcher and native handle, closes
 * the splash screen once the window has loaded, and shuts down this window's dispatcher when it
 * closes.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using WixToolset.Mba.Core;

namespace InstallerBootstrapperApplication
{
    /// <summary>
    /// Interaction logic for ModifyWindow.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1715:IdentifiersShouldHaveCorrectPrefix", MessageId = "I", Justification = "'I' denotes implementation of Custom MBA mode.")]
    public partial class ModifyWindow : Window
    {
        public ModifyWindow(MainViewModel viewModel)
        {
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // the installation view model from the start.
            DataContext = viewModel.m_InstallationViewModel;

            Loaded += (object sender, RoutedEventArgs e) => CustomUI.Model.m_Engine.CloseSplashScreen();
            Closed += (object sender, System.EventArgs e) => Dispatcher.InvokeShutdown();

            InitializeComponent();

            viewModel.m_Dispatcher = Dispatcher;

            // EnsureHandle creates the native window handle before the window is shown, so the
            // view model holds a valid handle at once.
            viewModel.ViewWindowHandle = new WindowInteropHelper(this).EnsureHandle();

            m_ViewModel = viewModel;
            SetupPropertyValues(true);
            SetupUIStrings();
        }

        private void OnExitClicked(object sender, RoutedEventArgs e)
        {
            CustomUI.BootstrapperDispatcher.InvokeShutdown();
        }

        private void OnNextClicked(object sender, RoutedEventArgs e)
        {
            // Hide rather than Close keeps this window alive, so its Closed handler does not shut
            // down the dispatcher while the next View runs.
            Hide();

            if (m_WantedAction == LaunchAction.Repair)
            {
                CustomUI.Model.m_PlannedAction = LaunchAction.Repair;

                var view = new View(m_ViewModel, true);
                view.Show();
            }
            else
            {
                CustomUI.Model.m_PlannedAction = LaunchAction.Uninstall;

                var view = new View(m_ViewModel, true);
                view.Show();
            }
        }

        /// <summary>
        /// If neither radio button is checked, m_WantedAction keeps its previous value.
        /// </summary>
        private void OnModifyActionChanged(object sender, RoutedEventArgs e)
        {
            if (RepairRB.IsChecked.Value == true)
            {
                m_WantedAction = LaunchAction.Repair;
            }
            else if (UninstallRB.IsChecked.Value == true)
            {
                m_WantedAction = LaunchAction.Uninstall;
            }
        }

        private void SetupPropertyValues(bool reset)
        {
            if (reset)
            {
                m_WantedAction = LaunchAction.Repair;
                RepairRB.IsChecked = true;
            }
        }

        private void SetupUIStrings()
        {
            // With m_Product "App" and m_Version "2.3.1" the title reads "App 2.3.1"; the heading
            // uses m_MajorVersion instead.
            Title = string.Format("{0} {1}", CustomUI.Model.m_Product, CustomUI.Model.m_Version);
            InstallerTitle.Text = string.Format("{0} Version {1}", CustomUI.Model.m_Product, CustomUI.Model.m_MajorVersion);
        }

        private MainViewModel m_ViewModel;

        private LaunchAction m_WantedAction;
    }

}
