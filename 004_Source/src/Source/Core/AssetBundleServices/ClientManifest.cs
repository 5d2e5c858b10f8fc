/*
 * Holds a serialized client manifest asset with asset reference lists for weapons, avatars, avatar
 * types and perks, a list of extra bundle types, and a list pairing each local bundle name with a
 * hash. GetLocalBundle looks up that local list by bundle name. ClientLocalBundle is the
 * serializable pair stored in that list.
 */
using System;
using System.Collections.Generic;
using Source.Game.Data;
using UnityEngine;

namespace Source.Core.AssetBundleServices
{
    [CreateAssetMenu(menuName = "Create Client Manifest")]
    public sealed class ClientManifest : Visual
    {
        public static readonly string ClientManifestLocation = "Data/ClientManifest";

        [SerializeField]
        private List<AssetReference> _weaponTypes;
        public List<AssetReference> WeaponTypes { get { return _weaponTypes; } }

        [SerializeField]
        private List<AssetReference> _avatarTypes;

        [SerializeField]
        private List<AssetReference> _avatars;
        public List<AssetReference> Avatars { get { return _avatars; } }

        public List<AssetReference> AvatarTypes { get { return _avatarTypes; } }

        [SerializeField]
        private List<AssetReference> _perks;
        public List<AssetReference> Perks { get { return _perks; } }

        [SerializeField]
        private List<AssetBundleType> _otherBundles;
        public List<AssetBundleType> OtherBundles { get { return _otherBundles; } }

        [SerializeField]
        private List<ClientLocalBundle> _localAssetBundles;
        public List<ClientLocalBundle> LocalAssetBundle { 
            get { return _localAssetBundles; }
            set { _localAssetBundles = value; }
        }

        /// <summary>
        /// Returns the first entry whose AssetBundle equals assetBundleName by ordinal string
        /// comparison. It returns null when the list is null, empty or has no match, so callers
        /// must null-check the result.
        /// </summary>
        internal ClientLocalBundle GetLocalBundle(string assetBundleName)
        {
            var asset = default(ClientLocalBundle);
            if (_localAssetBundles != null && _localAssetBundles.Count > 0)
            {
                var count = _localAssetBundles.Count;
                for (var i = 0; i < count; i++)
                {
                    var localBundle = _localAssetBundles[i];
                    if (localBundle.AssetBundle == assetBundleName)
                    {
                        asset = localBundle;
                        // The loop stops at the first match, so when names are duplicated the
                        // later entries are never returned.
                        break;
                    }
                }
            }
            return asset;
        }
    }



    /// <summary>
    /// Public fields together with [Serializable] let Unity serialize each pair inside the
    /// manifest's list.
    /// </summary>
    [Serializable]
    public sealed class ClientLocalBundle
    {
        public string AssetBundle;
        public string LocalHash;
        public ClientLocalBundle(string assetBundle, string localHash)
        {
            AssetBundle = assetBundle;
            LocalHash = localHash;
        }
    }
}
