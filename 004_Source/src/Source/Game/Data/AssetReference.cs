/*
 * Serializable value type that names an asset by asset name and asset bundle and also stores a
 * GUID string. The three public constants equal the names of the serialized fields. IsValid
 * decides whether the reference is usable.
 */
using Source.Core.Attributes;
using System;
using UnityEngine;

namespace Source.Game.Data
{
    [Serializable]
    public struct AssetReference
    {
        public const string GUIDPropertyName = "_guid";
        public const string AssetNamePropertyName = "_assetName";
        public const string AssetBundlePropertyName = "_assetBundle";

        /// <summary>
        /// Default has every string null rather than empty, and IsValid treats that as invalid.
        /// </summary>
        public static readonly AssetReference Default = default;

        [SerializeField]
        private string _guid;

        [SerializeField]
        private string _assetName;

        [SerializeField]
        private string _assetBundle;

        /// <summary>
        /// The one-argument form sets the bundle to an empty string, so IsValid passes only when
        /// needsAssetBundle is false.
        /// </summary>
        public AssetReference(string assetName) : this(assetName, string.Empty)
        {
        }

        public AssetReference(string assetName, string assetbundleName)
        {
            _guid = string.Empty;
            _assetName = assetName;
            _assetBundle = assetbundleName;
        }

        public string GUID { get => _guid; set => _guid = value; }
        public string AssetName => _assetName;
        public string AssetBundle => _assetBundle;

        public void UpdateAssetReference(string newGUID = "") { }

        internal bool AssignAssetFromQuery(string filter, string[] searchFolders = null)
        {
            return false;
        }

        public T LoadAsset<T>() where T : UnityEngine.Object
        {
            T asset = default;

            return asset;
        }

        public bool IsValid(bool needsAssetBundle = true)
        {
            // Example: a set name with an empty bundle gives false by default but true with
            // needsAssetBundle false.
            return needsAssetBundle ? !string.IsNullOrEmpty(_assetName) && !string.IsNullOrEmpty(_assetBundle) : !string.IsNullOrEmpty(_assetName);
        }

        public override string ToString()
        {
            return string.Format("AssetName: {0} AssetBundle: {1}", _assetName, _assetBundle);
        }
    }
}
