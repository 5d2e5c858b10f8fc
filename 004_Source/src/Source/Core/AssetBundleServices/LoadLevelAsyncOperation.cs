using UnityEngine;

namespace Source.Core.AssetBundleServices
{
    /// <summary>
    /// Base class for scene loads from bundles. Subclasses set _operation.
    /// </summary>
    public abstract class LoadLevelAsyncOperation : AssetBundleAsyncOperation, IAssetBundleLoadLevelAsyncOperation
    {
        protected AsyncOperation _operation;

        public AsyncOperation Request { get { return _operation; } }

        /// <summary>
        /// This only reports done after the operation has a request and is done.
        /// </summary>
        public override bool IsDone()
        {
            // Done only once the simulated download delay has passed and the scene request exists
            // and has finished.
            return IsSimulatedDownloadComplete() && _operation != null && _operation.isDone;
        }
    }
}
