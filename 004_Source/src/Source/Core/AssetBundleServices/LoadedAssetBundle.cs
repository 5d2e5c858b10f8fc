/*
 * Wraps a loaded AssetBundle with an optional reference count that callers raise and lower as they
 * use it.
 */
using UnityEngine;

namespace Source.Core.AssetBundleServices
{
    /// <summary>
    /// Represents an AssetBundle and its reference count.
    /// </summary>
    public sealed class LoadedAssetBundle
    {
        private int _referenceCount;
        private UnityEngine.AssetBundle _bundle;
        private bool _referenceTracking = false;

        /// <summary>
        /// Tracking defaults to on here even though the field initializer is false. With tracking
        /// off, both count methods do nothing and ReferenceCount stays 0.
        /// </summary>
        public LoadedAssetBundle(bool referenceTracking = true)
        {
            _referenceTracking = referenceTracking;
        }

        public AssetBundle Bundle { get { return _bundle; } }
        public int ReferenceCount { get { return _referenceCount; } }
        public bool ReferenceTracking { get { return _referenceTracking; } }

        public void IncreaseReferenceCount()
        {
            if (_referenceTracking)
            {
                _referenceCount += 1;
            }
        }
        public void DecreaseReferenceCount()
        {
            if (_referenceTracking)
            {
                _referenceCount -= 1;
            }
        }

        public bool Contains(string assetName)
        {
            // Returns false until SetBundle has supplied a non-null bundle.
            return _bundle != null ? _bundle.Contains(assetName) : false;
        }

        public void SetBundle(AssetBundle bundle)
        {
            _bundle = bundle;
        }
    }
}
