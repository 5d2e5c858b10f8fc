/*
 * Base for bundle operations that produce one asset of type T; subclasses set _asset, and callers
 * read Asset after enumeration ends.
 */
using UnityEngine;
namespace Source.Core.AssetBundleServices
{
    public abstract class AssetBundleLoadAsyncOperation<T> : AssetBundleAsyncOperation where T : Object
    {
        #region Protected Fields
        protected T _asset;
        #endregion

        #region Public Access
        public T Asset
        {
            get
            {
                return _asset;
            }
        }
        #endregion
    }
}
