/*
 * Keeps loaded Unity objects by name with a reference count, so one loaded asset can be shared and
 * dropped when its last user releases it. CacheAsset adds an entry at count 1, GetAsset hands the
 * object out and adds one, and ReleaseAsset subtracts one and removes the entry at zero. For
 * example, cache, get, release, release leaves nothing behind. Removing an entry only forgets the
 * reference; nothing here unloads the object.
 */
using System;
using System.Collections.Generic;
using SYBEVAN.Logging;
using UnityEngine;

namespace Source.Core.ResourceServices
{
    public class ReferencedAsset
    {
        public UnityEngine.Object Asset;
        public int ReferenceCount;

        public ReferencedAsset(UnityEngine.Object asset)
        {
            Asset = asset;
            // The caller that caches the asset holds the first reference.
            ReferenceCount = 1;
        }
    }

    public sealed class ResourceCache : IDisposable
    {
        private ISBMLog _logger;
        private Dictionary<string, ReferencedAsset> _cache = null;

        public ResourceCache(ISBMLog logger)
        {
            _logger = logger;
            _cache = new Dictionary<string, ReferencedAsset>(new StringComparer());
        }

        public Dictionary<string, ReferencedAsset> Cache { get { return _cache; } }

        public void Dispose()
        {
            ClearCache();
        }

        public bool ContainsAssets(string assetName)
        {
            ReferencedAsset cachedAsset = null;

            return _cache.TryGetValue(assetName, out cachedAsset);
        }

        public void CacheAsset(string assetName, UnityEngine.Object asset)
        {
            ReferencedAsset cachedAsset = null;

            // Null assets are logged and never stored, so no entry ever holds a null object.
            if (asset != null)
            {
                //  Make sure the asset isn't already in the cache, if it is,
                //  do nothing, its already in there as intended...
                if (!_cache.TryGetValue(assetName, out cachedAsset))
                {
                    ReferencedAsset newAsset = new ReferencedAsset(asset);
                    _cache.Add(assetName, newAsset);
                }
            }
            else
            {
                _logger.LogError("Attempting to cache a null asset! AssetName: {0}", assetName);
            }
        }

        public T GetAsset<T>(string assetName) where T : UnityEngine.Object
        {
            ReferencedAsset cachedAsset = null;
            // Expects the name to be present, so check ContainsAssets first. The count rises even
            // if the cast to T yields null.
            _cache.TryGetValue(assetName, out cachedAsset);

            cachedAsset.ReferenceCount++;

            return cachedAsset.Asset as T;
        }

        public void ReleaseAsset(string assetName)
        {
            ReferencedAsset cachedAsset = null;

            if (_cache.TryGetValue(assetName, out cachedAsset))
            {
                // The entry is removed once the count reaches zero or below; an asset cached once
                // and fetched once needs two releases.
                if (--cachedAsset.ReferenceCount <= 0)
                {
                    if (!_cache.Remove(assetName))
                    {
                        _logger.LogError("Unable to remove cached asset Name: {0}", assetName);
                    }
                    else
                    {
                        cachedAsset = null;
                    }
                }
            }
        }

        internal void ClearCache()
        {
            // Drops every entry regardless of reference count; Dispose relies on this.
            _cache.Clear();
        }
    }
}
