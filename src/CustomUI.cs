using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows;
using WixToolset.Mba.Core;

using Microsoft.Win32;

namespace InstallerBootstrapperApplication
{
    /// <summary>
    /// The custom UI class for the bootstrapper application.
    /// </summary>
    public class CustomUI : BootstrapperApplication
    {
        /// <summary>
        /// The primary constructor for CustomUI
        /// </summary>
        public CustomUI(IEngine engine, IBootstrapperCommand command)
            : base(engine)
        {
            this.Command = command;
            this.Manifest = new BootstrapperApplicationData();
        }

        /// <summary>
        /// The underlying engine instance.
        /// </summary>
        internal IEngine Engine => engine;

        /// <summary>
        /// The command line to the bootstrapper.
        /// </summary>
        internal IBootstrapperCommand Command { get; }

        /// <summary>
        /// The bootstrapper manifest.
        /// </summary>
        internal IBootstrapperApplicationData Manifest { get; }

        /// <summary>
        /// Container for all data and state related to this bootstrapper application.
        /// </summary>
        public static Model Model { get; private set; }

        /// <summary>
        /// The WPF window for the bootstrapper application. It is held as an object, so that this
        /// class loads, and the host can create it, where WPF's assemblies are absent.
        /// </summary>
        public static Window View { get { return (Window)m_View; } private set { m_View = value; } }
        private static object m_View;

        /// <summary>
        /// Dispatcher that created this bootstrapper application.
        /// </summary>
        public static Dispatcher BootstrapperDispatcher { get; private set; }

        /// <summary>
        /// Entry point that is called when the bootstrapper application is ready to run.
        /// </summary>
        /// <remarks>
        /// Main logic of your custom bootstrapper UI should start here.
        /// </remarks>
        protected override void Run()
        {
            WaitForDebugger();

            this.Engine.Log(LogLevel.Verbose, "Starting Boostrapper Application");

            // Create our model
            Model = new Model(this);

            // Keep our dispatcher so we can allow other threads to call .Invoke() on us.
            BootstrapperDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            var vm = new MainViewModel();

            // If we are executing a workflow, create the main view without showing it.
            if (this.Command.Action == LaunchAction.Install
                || this.Command.Action == LaunchAction.UpdateReplace
                || this.Command.Action == LaunchAction.Uninstall
                || this.Command.Action == LaunchAction.Repair)
            {
                // The workflow window is created hidden. ShowUI is not called here, so this branch
                // only shows it if something else calls ShowUI.
                View = new View(vm, false);
            }
            else if (this.Command.Action == LaunchAction.Modify)
            {
                View = new ModifyWindow(vm);
                // ShowUI only shows the window for Passive or Full display, so a quiet Modify run
                // keeps it hidden.
                ShowUI();
            }
            else // Unknown action. Show an error.
            {
                // An unknown action leaves View null, yet detection and the dispatcher still run.
                // Handlers that touch View assume one was created.
                MessageBoxEx.Show(String.Format("Unable to handle the action: {0}", this.Command.Action.ToString()), "Error");
            }

            // Detect what is installed
            Engine.Detect();

            // Dispatcher.Run blocks this thread until something calls InvokeShutdown on the
            // dispatcher, for example the downgrade or unattended paths; Model.m_Result is read
            // only after that.
            Dispatcher.Run();

            // m_Result holds the last ApplyComplete status, or its default when apply never ran
            // and the dispatcher was shut down early.
            int res = Model.m_Result;
            // If our result is a Win32 HRESULT, pass on the plain error code
            if ((res & 0xFFFF0000L) == 0x80070000L)
                res &= 65535;

            // Close bootstrapper after dispatcher stops
            engine.Quit(res);
        }

        /// <summary>
        /// Tells the bootstrapper application to display the user interface.
        /// </summary>
        public static void ShowUI()
        {
            // Quiet and None display modes never show the window, though the view model still
            // receives every engine event.
            if (Model.m_Command.Display == WixToolset.Mba.Core.Display.Passive || Model.m_Command.Display == WixToolset.Mba.Core.Display.Full)
            {
                Model.m_Engine.Log(LogLevel.Verbose, "Launching Custom UI");
                View.Show();
            }
        }

        /// <summary>
        /// Convenience method for testing operation HResults to see if they were successful.
        /// </summary>
        /// <param name="status">Status of the Custom Action operation.</param>
        /// <returns>True if the HResult indicates success.</returns>
        public static bool Succeeded(int status)
        {
            // HRESULT success is any non-negative value, so S_FALSE (1) also counts as success.
            return 0 <= status;
        }

        /// <summary>
        /// Plans the package for the given action.
        /// </summary>
        /// <param name="action">Action to plan.</param>
        public static void Plan(LaunchAction action)
        {
            // The action is stored before Plan is called so that ApplyComplete can read which
            // action was planned.
            Model.m_PlannedAction = action;

            Model.m_Engine.Plan(Model.m_PlannedAction);
        }

        /// <summary>
        /// Plans the layout into the command line's layout directory, or into the current
        /// directory when none is given.
        /// </summary>
        public static void PlanLayout()
        {
            // If a layout directory wasn't specified, use the current directory.
            if (String.IsNullOrEmpty(Model.m_Command.LayoutDirectory))
            {
                Model.m_LayoutDirectory = Directory.GetCurrentDirectory();
            }
            else
            {
                Model.m_LayoutDirectory = Model.m_Command.LayoutDirectory;
            }

            Plan(Model.m_Command.Action);
        }

        /// <summary>
        /// The message is built here but is not shown, logged or handed back to the engine.
        /// </summary>
        private void EventProviderOnExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs executeFilesInUseEventArgs)
        {
            // Build string of all applications using files 
            var builder = new StringBuilder("The following files are in use. Please close the applications that are using them.n");

            foreach (string str in executeFilesInUseEventArgs.Files)
            {
                builder.AppendLine(" - " + str);
            }
        }

        private void WaitForDebugger()
        {
            // Any command line that contains the text DEBUG, even as part of a longer argument,
            // blocks here until a debugger attaches.
            if (Command.CommandLine.Contains("DEBUG"))
            {
                Engine.Log(LogLevel.Verbose, "Waiting for debugger to be attached...");
                // Polls every 500 ms with no timeout, so without a debugger the process waits
                // indefinitely.
                while (!Debugger.IsAttached)
                {
                    Thread.Sleep(500);
                }

                Debugger.Break();
            }
        }


        /// <summary>
        /// True if the OS supports User Account Control (Vista and above)
        /// </summary>
        public static bool OperatingSystemSupportsUAC
        {
            get
            {
                // Major version 6 and above is Vista or later, the versions that have User Account
                // Control.
                return (Environment.OSVersion.Version.Major >= 6);
            }
        }

        /// <summary>
        /// True if the current user is running with administrator privileges.
        /// </summary>
        public static bool UserIsRunningAsAdmin
        {
            get
            {
                var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                // With UAC, a filtered admin token reports false until the process is elevated.
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}
