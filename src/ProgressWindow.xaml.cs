/*
 * Shows install progress bound to the view model's progress data, and turns its Cancel button into
 * a Finish button when the work ends. A once-a-second timer on the view model's dispatcher watches
 * ProgressFinished. When it is set, InstallFinished hides the wait text and swaps the button's
 * click handler from cancel to exit. Closing the window shuts down its dispatcher.
 */
using System.Windows.Threading;
using System.Windows;
using System;
using WixToolset.Mba.Core;

namespace InstallerBootstrapperApplication
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        private MainViewModel m_ViewModel;
        public ProgressWindow(MainViewModel viewModel) : base()
        {
            // Ends this window's dispatcher loop when it closes, so the thread running the window
            // can finish.
            Closed += (sender, e) => this.Dispatcher.InvokeShutdown();
            m_ViewModel = viewModel;
            // The DataContext is set before InitializeComponent so the XAML bindings resolve
            // against the progress view model.
            DataContext = m_ViewModel.m_ProgressViewModel;
            InitializeComponent();

            SetupUIStrings();
            // This constructor starts the timer at once. It polls ProgressFinished every second on
            // the view model's dispatcher, and stops once it is set.
            DispatcherTimer finishTimer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal, OnDispatcherTimerTick, m_ViewModel.m_Dispatcher);
        }

        private void OnCancelBtnClick(object sender, RoutedEventArgs e)
        {
            // Cancel does nothing unless the engine is applying. When the cancel is accepted,
            // AutoClose is set.
            if (InstallationState.Applying == m_ViewModel?.InstallState)
            {
                m_ViewModel.OnCancel();
                if (m_ViewModel.Canceled)
                    m_ViewModel.AutoClose = true;
            }
        }

        private void OnExitBtnClick(object sender, RoutedEventArgs e)
        {
            m_ViewModel.OnExit();
        }

        private void OnDispatcherTimerTick(object sender, EventArgs e)
        {
            if (m_ViewModel.m_ProgressViewModel.ProgressFinished)
            {
                ((DispatcherTimer)sender).Stop();
                InstallFinished();
            }
        }

        public void InstallFinished()
        {
            TitleText.Visibility = Visibility.Hidden;
            CancelBtn.Content = "Finish";
            // The cancel handler is removed before the exit handler is added, so a Finish click
            // only exits.
            CancelBtn.Click -= OnCancelBtnClick;
            CancelBtn.Click += OnExitBtnClick;
        }

        private void SetupUIStrings()
        {
            Title = string.Format("{0} {1}", CustomUI.Model.m_Product, CustomUI.Model.m_Version);
            InstallerTitle.Text = string.Format("{0} Version {1}", CustomUI.Model.m_Product, CustomUI.Model.m_MajorVersion);

            // Other actions use the enum name plus "s", e.g. Install gives "Installs".
            // UpdateReplace is special-cased because that rule would give "UpdateReplaces".
            if(CustomUI.Model.m_PlannedAction ==  LaunchAction.UpdateReplace)
                TitleText.Text = string.Format("Please wait while {0} {1} Updates", CustomUI.Model.m_Product, CustomUI.Model.m_Version);
            else
                TitleText.Text = string.Format("Please wait while {0} {1} {2}s", CustomUI.Model.m_Product, CustomUI.Model.m_Version, CustomUI.Model.m_PlannedAction.ToString());

        }
    }
}
