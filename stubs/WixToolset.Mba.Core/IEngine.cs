// Stand-in for WiX's WixToolset.Mba.Core library: the engine as the bootstrapper application calls it.
using System;

namespace WixToolset.Mba.Core
{
    /// <summary>
    /// The library's engine interface has more members, such as Elevate, FormatString and
    /// EvaluateCondition.
    /// </summary>
    public interface IEngine
    {
        void Log(LogLevel level, string message);

        void Detect();

        void Plan(LaunchAction action);

        void Apply(IntPtr hwndParent);

        void Quit(int exitCode);

        bool ContainsVariable(string name);

        string GetVariableString(string name);

        string GetVariableVersion(string name);

        long GetVariableNumeric(string name);

        void SetVariableString(string name, string value, bool formatted);

        void SetVariableNumeric(string name, long value);

        int CompareVersions(string version1, string version2);

        void SetUpdate(string localSource, string downloadSource, long size, UpdateHashType hashType, string hash);

        void CloseSplashScreen();
    }
}
