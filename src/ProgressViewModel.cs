/*
 * Supplies ProgressWindow with overall progress, the name of the current package and an
 * end-of-apply flag. It gets these from four engine events that the constructor subscribes to.
 * Each handler logs the event's name and sets one of the notifying properties. The Progress
 * handler also carries the user's accepted cancel from the shared MainViewModel back to the
 * engine.
 */
using System;
using WixToolset.Mba.Core;

namespace InstallerBootstrapperApplication
{
    /// <summary>
    /// ProgressWindow's data: the overall progress, the package at work, and whether the apply ended.
    /// </summary>
    public class ProgressViewModel : PropertyNotifyBase
    {
        #region Constructor

        public ProgressViewModel(MainViewModel mainViewModel)
        {
            m_MainViewModel = mainViewModel;

            // CustomUI.Model and its m_Bootstrapper must already be set when this runs, or these
            // lines throw a NullReferenceException.
            CustomUI.Model.m_Bootstrapper.Progress += new EventHandler<ProgressEventArgs>(this.ApplyProgress);
            CustomUI.Model.m_Bootstrapper.CacheAcquireBegin += new EventHandler<CacheAcquireBeginEventArgs>(this.CacheAcquireBegin);
            CustomUI.Model.m_Bootstrapper.ExecutePackageBegin += new EventHandler<ExecutePackageBeginEventArgs>(this.ExecutePackageBegin);
            CustomUI.Model.m_Bootstrapper.ApplyComplete += new EventHandler<ApplyCompleteEventArgs>(this.ApplyComplete);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The overall progress, from 0 to 100.
        /// </summary>
        public int Progress
        {
            get { return m_Progress; }
            set
            {
                // The equality check keeps repeated reports quiet: two reports of 50 raise only
                // one PropertyChanged.
                if (m_Progress != value)
                {
                    m_Progress = value;
                    OnPropertyChanged("Progress");
                }
            }
        }

        /// <summary>
        /// The display name of the package being cached or executed.
        /// </summary>
        public string Message
        {
            get { return m_Message; }
            set
            {
                if (m_Message != value)
                {
                    m_Message = value;
                    OnPropertyChanged("Message");
                }
            }
        }

        /// <summary>
        /// Set once the apply is complete; ProgressWindow's timer polls it.
        /// </summary>
        public bool ProgressFinished
        {
            get { return m_ProgressFinished; }
            set
            {
                if (m_ProgressFinished != value)
                {
                    m_ProgressFinished = value;
                    OnPropertyChanged("ProgressFinished");
                }
            }
        }

        #endregion

        #region Bootstrapper event handlers.

        /// <summary>
        /// The engine reports the overall progress; a cancel the user accepted is handed back here.
        /// </summary>
        private void ApplyProgress(object sender, ProgressEventArgs e)
        {
            CustomUI.Model.m_Engine.Log(LogLevel.Verbose, "Progress");
            Progress = e.OverallPercentage;
            // Cancel is rewritten at every report, so a Yes given between two reports reaches the
            // engine at the next one, and false is written back while Canceled stays false.
            e.Cancel = m_MainViewModel.Canceled;
        }

        private void CacheAcquireBegin(object sender, CacheAcquireBeginEventArgs e)
        {
            CustomUI.Model.m_Engine.Log(LogLevel.Verbose, "CacheAcquireBegin");
            // The id may name a package or a container, and GetPackageName turns it into the text
            // shown. The cache and execute phases share Message, so the later phase replaces the
            // earlier phase's name.
            Message = CustomUI.Model.GetPackageName(e.PackageOrContainerId);
        }

        private void ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            CustomUI.Model.m_Engine.Log(LogLevel.Verbose, "ExecutePackageBegin");
            Message = CustomUI.Model.GetPackageName(e.PackageId);
        }

        private void ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            CustomUI.Model.m_Engine.Log(LogLevel.Verbose, "ApplyComplete");
            // This is set whatever e.Status holds, so a failed or canceled apply also counts as
            // finished. Nothing in this class sets it back to false.
            ProgressFinished = true;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Kept only so that ApplyProgress can read Canceled.
        /// </summary>
        private readonly MainViewModel m_MainViewModel;
        private int m_Progress;
        private string m_Message;
        private bool m_ProgressFinished;

        #endregion
    }
}
