// Stand-in for WiX's WixToolset.Mba.Core library: the command the engine hands the bootstrapper application.
using System.Collections.Generic;
using System.Text;

namespace WixToolset.Mba.Core
{
    public interface IBootstrapperCommand
    {
        LaunchAction Action { get; }

        Display Display { get; }

        string LayoutDirectory { get; }

        string CommandLine { get; }

        ResumeType Resume { get; }
    }

    public class BootstrapperCommand : IBootstrapperCommand
    {
        public BootstrapperCommand(LaunchAction action, Display display, string layoutDirectory, string commandLine, ResumeType resume)
        {
            Action = action;
            Display = display;
            LayoutDirectory = layoutDirectory;
            CommandLine = commandLine;
            Resume = resume;
        }

        public LaunchAction Action { get; }

        public Display Display { get; }

        public string LayoutDirectory { get; }

        public string CommandLine { get; }

        public ResumeType Resume { get; }

        /// <summary>
        /// Splits a command line at white space outside double quotes; the quotes themselves are dropped.
        /// </summary>
        public static string[] ParseCommandLineToArgs(string commandLine)
        {
            var args = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            bool started = false;
            foreach (char c in commandLine ?? string.Empty)
            {
                // Every double quote only toggles quoting here, whereas the library splits by the
                // Windows command-line rules, where a backslash before a quote makes it literal.
                if (c == '"')
                {
                    quoted = !quoted;
                    started = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (started)
                    {
                        args.Add(current.ToString());
                        current.Clear();
                        started = false;
                    }
                }
                else
                {
                    current.Append(c);
                    started = true;
                }
            }
            if (started)
            {
                args.Add(current.ToString());
            }
            return args.ToArray();
        }
    }
}
