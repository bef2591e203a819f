// Stand-in for WiX's WixToolset.Mba.Core library: the bootstrapper application's base class, its
// factory, and the calls through which a host starts it and raises the engine's events.
using System;

namespace WixToolset.Mba.Core
{
    /// <summary>
    /// The engine's events, as the bootstrapper application's view models subscribe to them.
    /// </summary>
    public interface IDefaultBootstrapperApplication
    {
        /// <summary>
        /// Only some of the engine's events are declared here. The library's interface has many
        /// more, such as Startup, Shutdown, PlanBegin and ExecuteBegin.
        /// </summary>
        event EventHandler<DetectBeginEventArgs> DetectBegin;
        event EventHandler<DetectRelatedBundleEventArgs> DetectRelatedBundle;
        event EventHandler<DetectUpdateBeginEventArgs> DetectUpdateBegin;
        event EventHandler<DetectUpdateEventArgs> DetectUpdate;
        event EventHandler<DetectUpdateCompleteEventArgs> DetectUpdateComplete;
        event EventHandler<DetectMsiFeatureEventArgs> DetectMsiFeature;
        event EventHandler<DetectCompleteEventArgs> DetectComplete;
        event EventHandler<PlanPackageBeginEventArgs> PlanPackageBegin;
        event EventHandler<PlanMsiFeatureEventArgs> PlanMsiFeature;
        event EventHandler<PlanCompleteEventArgs> PlanComplete;
        event EventHandler<ApplyBeginEventArgs> ApplyBegin;
        event EventHandler<CacheAcquireBeginEventArgs> CacheAcquireBegin;
        event EventHandler<CacheAcquireResolvingEventArgs> CacheAcquireResolving;
        event EventHandler<CacheAcquireCompleteEventArgs> CacheAcquireComplete;
        event EventHandler<ExecutePackageBeginEventArgs> ExecutePackageBegin;
        event EventHandler<ProgressEventArgs> Progress;
        event EventHandler<ExecutePackageCompleteEventArgs> ExecutePackageComplete;
        event EventHandler<ErrorEventArgs> Error;
        event EventHandler<ApplyCompleteEventArgs> ApplyComplete;
        event EventHandler<SetUpdateCompleteEventArgs> SetUpdateComplete;
    }

    /// <summary>
    /// What a host calls: Start runs the application, and each On call raises one event with the
    /// arguments the engine built, so that the engine can read back the handlers' answers.
    /// </summary>
    public interface IBootstrapperApplication
    {
        void Start();
        void OnDetectBegin(DetectBeginEventArgs args);
        void OnDetectRelatedBundle(DetectRelatedBundleEventArgs args);
        void OnDetectUpdateBegin(DetectUpdateBeginEventArgs args);
        void OnDetectUpdate(DetectUpdateEventArgs args);
        void OnDetectUpdateComplete(DetectUpdateCompleteEventArgs args);
        void OnDetectMsiFeature(DetectMsiFeatureEventArgs args);
        void OnDetectComplete(DetectCompleteEventArgs args);
        void OnPlanPackageBegin(PlanPackageBeginEventArgs args);
        void OnPlanMsiFeature(PlanMsiFeatureEventArgs args);
        void OnPlanComplete(PlanCompleteEventArgs args);
        void OnApplyBegin(ApplyBeginEventArgs args);
        void OnCacheAcquireBegin(CacheAcquireBeginEventArgs args);
        void OnCacheAcquireResolving(CacheAcquireResolvingEventArgs args);
        void OnCacheAcquireComplete(CacheAcquireCompleteEventArgs args);
        void OnExecutePackageBegin(ExecutePackageBeginEventArgs args);
        void OnProgress(ProgressEventArgs args);
        void OnExecutePackageComplete(ExecutePackageCompleteEventArgs args);
        void OnError(ErrorEventArgs args);
        void OnApplyComplete(ApplyCompleteEventArgs args);
        void OnSetUpdateComplete(SetUpdateCompleteEventArgs args);
    }

    public abstract class BootstrapperApplication : IDefaultBootstrapperApplication, IBootstrapperApplication
    {
        protected readonly IEngine engine;

        protected BootstrapperApplication(IEngine engine)
        {
            this.engine = engine;
        }

        protected abstract void Run();

        public void Start() => Run();

        public event EventHandler<DetectBeginEventArgs> DetectBegin;
        public event EventHandler<DetectRelatedBundleEventArgs> DetectRelatedBundle;
        public event EventHandler<DetectUpdateBeginEventArgs> DetectUpdateBegin;
        public event EventHandler<DetectUpdateEventArgs> DetectUpdate;
        public event EventHandler<DetectUpdateCompleteEventArgs> DetectUpdateComplete;
        public event EventHandler<DetectMsiFeatureEventArgs> DetectMsiFeature;
        public event EventHandler<DetectCompleteEventArgs> DetectComplete;
        public event EventHandler<PlanPackageBeginEventArgs> PlanPackageBegin;
        public event EventHandler<PlanMsiFeatureEventArgs> PlanMsiFeature;
        public event EventHandler<PlanCompleteEventArgs> PlanComplete;
        public event EventHandler<ApplyBeginEventArgs> ApplyBegin;
        public event EventHandler<CacheAcquireBeginEventArgs> CacheAcquireBegin;
        public event EventHandler<CacheAcquireResolvingEventArgs> CacheAcquireResolving;
        public event EventHandler<CacheAcquireCompleteEventArgs> CacheAcquireComplete;
        public event EventHandler<ExecutePackageBeginEventArgs> ExecutePackageBegin;
        public event EventHandler<ProgressEventArgs> Progress;
        public event EventHandler<ExecutePackageCompleteEventArgs> ExecutePackageComplete;
        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<ApplyCompleteEventArgs> ApplyComplete;
        public event EventHandler<SetUpdateCompleteEventArgs> SetUpdateComplete;

        /// <summary>
        /// Each On call here only raises its event. In the library these are protected virtual
        /// methods that a derived application can override, and the engine reaches them through
        /// IBootstrapperApplication methods of a different shape.
        /// </summary>
        public void OnDetectBegin(DetectBeginEventArgs args) => DetectBegin?.Invoke(this, args);
        public void OnDetectRelatedBundle(DetectRelatedBundleEventArgs args) => DetectRelatedBundle?.Invoke(this, args);
        public void OnDetectUpdateBegin(DetectUpdateBeginEventArgs args) => DetectUpdateBegin?.Invoke(this, args);
        public void OnDetectUpdate(DetectUpdateEventArgs args) => DetectUpdate?.Invoke(this, args);
        public void OnDetectUpdateComplete(DetectUpdateCompleteEventArgs args) => DetectUpdateComplete?.Invoke(this, args);
        public void OnDetectMsiFeature(DetectMsiFeatureEventArgs args) => DetectMsiFeature?.Invoke(this, args);
        public void OnDetectComplete(DetectCompleteEventArgs args) => DetectComplete?.Invoke(this, args);
        public void OnPlanPackageBegin(PlanPackageBeginEventArgs args) => PlanPackageBegin?.Invoke(this, args);
        public void OnPlanMsiFeature(PlanMsiFeatureEventArgs args) => PlanMsiFeature?.Invoke(this, args);
        public void OnPlanComplete(PlanCompleteEventArgs args) => PlanComplete?.Invoke(this, args);
        public void OnApplyBegin(ApplyBeginEventArgs args) => ApplyBegin?.Invoke(this, args);
        public void OnCacheAcquireBegin(CacheAcquireBeginEventArgs args) => CacheAcquireBegin?.Invoke(this, args);
        public void OnCacheAcquireResolving(CacheAcquireResolvingEventArgs args) => CacheAcquireResolving?.Invoke(this, args);
        public void OnCacheAcquireComplete(CacheAcquireCompleteEventArgs args) => CacheAcquireComplete?.Invoke(this, args);
        public void OnExecutePackageBegin(ExecutePackageBeginEventArgs args) => ExecutePackageBegin?.Invoke(this, args);
        public void OnProgress(ProgressEventArgs args) => Progress?.Invoke(this, args);
        public void OnExecutePackageComplete(ExecutePackageCompleteEventArgs args) => ExecutePackageComplete?.Invoke(this, args);
        public void OnError(ErrorEventArgs args) => Error?.Invoke(this, args);
        public void OnApplyComplete(ApplyCompleteEventArgs args) => ApplyComplete?.Invoke(this, args);
        public void OnSetUpdateComplete(SetUpdateCompleteEventArgs args) => SetUpdateComplete?.Invoke(this, args);
    }

    public abstract class BaseBootstrapperApplicationFactory
    {
        /// <summary>
        /// The host's call: creates the application for this engine and command.
        /// </summary>
        public IBootstrapperApplication CreateBootstrapperApplication(IEngine engine, IBootstrapperCommand command) => Create(engine, command);

        /// <summary>
        /// In the library, the public entry is a Create that takes native argument and result
        /// pointers and builds the engine and command before calling this method, not
        /// CreateBootstrapperApplication.
        /// </summary>
        protected abstract IBootstrapperApplication Create(IEngine engine, IBootstrapperCommand bootstrapperCommand);
    }

    /// <summary>
    /// Names, on the bootstrapper application's assembly, the factory a host creates it with.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class BootstrapperApplicationFactoryAttribute : Attribute
    {
        public BootstrapperApplicationFactoryAttribute(Type bootstrapperApplicationFactoryType)
        {
            BootstrapperApplicationFactoryType = bootstrapperApplicationFactoryType;
        }

        public Type BootstrapperApplicationFactoryType { get; }
    }
}
