using WixToolset.Mba.Core;

[assembly: BootstrapperApplicationFactory(typeof(InstallerBootstrapperApplication.CustomUIFactory))]

namespace InstallerBootstrapperApplication
{
    /// <summary>
    /// Entry point factory that returns a custom UI bootstrapper workload.
    /// </summary>
    /// <remarks>
    /// This class is required by the exe boundary of the bootstrapper process and must be named properly.
    /// </remarks>
    public class CustomUIFactory : BaseBootstrapperApplicationFactory
    {
        /// <summary>
        /// The engine calls this once to get the application instance. The returned CustomUI
        /// receives the engine and the parsed command.
        /// </summary>
        protected override IBootstrapperApplication Create(IEngine engine, IBootstrapperCommand bootstrapperCommand)
        {
            return new CustomUI(engine, bootstrapperCommand);
        }
    }
}
