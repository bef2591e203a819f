// Stand-in for WiX's WixToolset.Mba.Core library: the arguments of the engine's events. The engine builds
// them; a handler answers through the settable properties, which the engine reads back.
using System;
using System.Collections.Generic;

namespace WixToolset.Mba.Core
{
    /// <summary>
    /// Only ProgressEventArgs has Cancel in this stub, whereas most of the library's event
    /// arguments carry one, so here other handlers have no way to stop an operation.
    /// </summary>
    public class DetectBeginEventArgs : EventArgs
    {
        public DetectBeginEventArgs(RegistrationType registrationType) { RegistrationType = registrationType; }

        public RegistrationType RegistrationType { get; }
    }

    public class DetectRelatedBundleEventArgs : EventArgs
    {
        public DetectRelatedBundleEventArgs(string productCode, RelationType relationType, string version)
        {
            ProductCode = productCode;
            RelationType = relationType;
            Version = version;
        }

        public string ProductCode { get; }

        public RelationType RelationType { get; }

        public string Version { get; }
    }

    public class DetectUpdateBeginEventArgs : EventArgs
    {
        /// <summary>
        /// Skip always starts true and no update location is given, whereas the library takes both
        /// from the engine, whose skip recommendation sets the starting value.
        /// </summary>
        public bool Skip { get; set; } = true;
    }

    public class DetectUpdateEventArgs : EventArgs
    {
        public DetectUpdateEventArgs(string updateLocation, long size, UpdateHashType hashAlgorithm, string hash, string version, string content)
        {
            UpdateLocation = updateLocation;
            Size = size;
            HashAlgorithm = hashAlgorithm;
            Hash = hash;
            Version = version;
            Content = content;
        }

        public string UpdateLocation { get; }

        public long Size { get; }

        public UpdateHashType HashAlgorithm { get; }

        public string Hash { get; }

        public string Version { get; }

        public string Content { get; }

        public bool StopProcessingUpdates { get; set; }
    }

    public class DetectUpdateCompleteEventArgs : EventArgs
    {
        public DetectUpdateCompleteEventArgs(int status) { Status = status; }

        public int Status { get; }

        public bool IgnoreError { get; set; }
    }

    public class DetectMsiFeatureEventArgs : EventArgs
    {
        public DetectMsiFeatureEventArgs(string featureId) { FeatureId = featureId; }

        public string FeatureId { get; }
    }

    public class DetectCompleteEventArgs : EventArgs
    {
        public DetectCompleteEventArgs(int status) { Status = status; }

        public int Status { get; }
    }

    /// <summary>
    /// Empty here, whereas the library's arguments name the package and give the recommended and
    /// settable request state.
    /// </summary>
    public class PlanPackageBeginEventArgs : EventArgs
    {
    }

    public class PlanMsiFeatureEventArgs : EventArgs
    {
        public PlanMsiFeatureEventArgs(string featureId, FeatureState state)
        {
            FeatureId = featureId;
            State = state;
        }

        public string FeatureId { get; }

        public FeatureState State { get; set; }
    }

    public class PlanCompleteEventArgs : EventArgs
    {
        public PlanCompleteEventArgs(int status) { Status = status; }

        public int Status { get; }
    }

    public class ApplyBeginEventArgs : EventArgs
    {
    }

    public class CacheAcquireBeginEventArgs : EventArgs
    {
        public CacheAcquireBeginEventArgs(string packageOrContainerId) { PackageOrContainerId = packageOrContainerId; }

        public string PackageOrContainerId { get; }
    }

    public class CacheAcquireResolvingEventArgs : EventArgs
    {
        public CacheAcquireResolvingEventArgs(string packageOrContainerId, CacheResolveOperation action)
        {
            PackageOrContainerId = packageOrContainerId;
            Action = action;
        }

        public string PackageOrContainerId { get; }

        public CacheResolveOperation Action { get; set; }
    }

    public class CacheAcquireCompleteEventArgs : EventArgs
    {
        public CacheAcquireCompleteEventArgs(string packageOrContainerId, int status)
        {
            PackageOrContainerId = packageOrContainerId;
            Status = status;
        }

        public string PackageOrContainerId { get; }

        public int Status { get; }

        public BOOTSTRAPPER_CACHEACQUIRECOMPLETE_ACTION Action { get; set; }
    }

    public class ExecutePackageBeginEventArgs : EventArgs
    {
        public ExecutePackageBeginEventArgs(string packageId, bool shouldExecute)
        {
            PackageId = packageId;
            ShouldExecute = shouldExecute;
        }

        public string PackageId { get; }

        public bool ShouldExecute { get; }
    }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int overallPercentage) { OverallPercentage = overallPercentage; }

        public int OverallPercentage { get; }

        public bool Cancel { get; set; }
    }

    public class ExecutePackageCompleteEventArgs : EventArgs
    {
        public ExecutePackageCompleteEventArgs(string packageId, int status)
        {
            PackageId = packageId;
            Status = status;
        }

        public string PackageId { get; }

        public int Status { get; }
    }

    public class ExecuteFilesInUseEventArgs : EventArgs
    {
        public ExecuteFilesInUseEventArgs(IList<string> files) { Files = files; }

        public IList<string> Files { get; }
    }

    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(ErrorType errorType, int errorCode, string errorMessage, int uiHint)
        {
            ErrorType = errorType;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
            UIHint = uiHint;
        }

        public ErrorType ErrorType { get; }

        public int ErrorCode { get; }

        public string ErrorMessage { get; }

        public int UIHint { get; }

        public Result Result { get; set; }
    }

    public class ApplyCompleteEventArgs : EventArgs
    {
        public ApplyCompleteEventArgs(int status) { Status = status; }

        public int Status { get; }
    }

    public class SetUpdateCompleteEventArgs : EventArgs
    {
        public SetUpdateCompleteEventArgs(string newPackageId) { NewPackageId = newPackageId; }

        public string NewPackageId { get; }
    }
}
