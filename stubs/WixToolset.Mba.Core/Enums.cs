// Stand-in for WiX's WixToolset.Mba.Core library: the enums the bootstrapper application names.
namespace WixToolset.Mba.Core
{
    public enum LaunchAction
    {
        Unknown,
        Layout,
        Uninstall,
        Install,
        Modify,
        Repair,
        UpdateReplace,
    }

    public enum Display
    {
        None,
        Quiet,
        Passive,
        Full,
    }

    /// <summary>
    /// With only Verbose defined it is 0 here, while the library's level list also holds None,
    /// Standard, Debug and Error.
    /// </summary>
    public enum LogLevel
    {
        Verbose,
    }

    public enum RelationType
    {
        None,
        Upgrade,
    }

    public enum ResumeType
    {
        None,
        Arp,
    }

    public enum RegistrationType
    {
        None,
        Full,
    }

    public enum FeatureState
    {
        Absent = 1,
        Local = 3,
    }

    public enum CacheResolveOperation
    {
        None,
        Local,
        Download,
    }

    public enum BOOTSTRAPPER_CACHEACQUIRECOMPLETE_ACTION
    {
        None,
        Retry,
    }

    public enum ErrorType
    {
        Windows,
        HttpServerAuthentication,
        HttpProxyAuthentication,
    }

    /// <summary>
    /// An answer to the engine, numbered as the Windows dialog results.
    /// </summary>
    public enum Result
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7,
        TryAgain = 10,
    }

    public enum UpdateHashType
    {
        None,
        Sha512,
    }
}
