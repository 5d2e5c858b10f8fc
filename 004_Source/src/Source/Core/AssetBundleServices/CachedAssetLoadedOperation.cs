/*
 * Wraps an asset already at hand as a load operation that is done at once, so MoveNext returns
 * false on its first call.
 */
using UnityEngine;

namespace Source.Core.AssetBundleServices
{
    public sealed class CachedAssetLoadedOperation<T> : AssetBundleLoadAsyncOperation<T> where T : Object
    {
        #region Constructor
        public CachedAssetLoadedOperation(T asset)
        {
            _asset = asset;
        }
        #endregion

        #region Override Methods
        public override bool IsDone()
        {
            return true;
        }
        #endregion
    }
}
