// Stand-in for WiX's Burn engine: the host program that loads the bootstrapper application.
using System;
using System.IO;
using System.Reflection;
using WixToolset.Mba.Core;

namespace Burn
{
    internal static class Program
    {
        /// <summary>
        /// Loads InstallerBootstrapperApplication.dll from this program's folder, creates the
        /// application through the factory its assembly names, runs it on this thread and exits
        /// with the code it handed to Quit.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            var engine = new Engine(folder);
            BootstrapperCommand command = engine.ParseCommandLine(args);

            Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, "InstallerBootstrapperApplication.dll"));
            var attribute = assembly.GetCustomAttribute<BootstrapperApplicationFactoryAttribute>();
            var factory = (BaseBootstrapperApplicationFactory)Activator.CreateInstance(attribute.BootstrapperApplicationFactoryType);
            engine.Application = factory.CreateBootstrapperApplication(engine, command);

            engine.Application.Start();
            return engine.ExitCode;
        }
    }
}
