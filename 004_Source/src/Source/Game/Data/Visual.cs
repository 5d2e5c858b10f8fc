/*
 * Abstract ScriptableObject base of the visual data assets. OnAssignMissingAssets is virtual so
 * subclasses can override it. It and OnUpdateReferences carry Button attributes labelled Find
 * Missing Assets and Update Asset References.
 */
using Source.Core.Attributes;
using UnityEngine;
using UnityEngine.U2D;

namespace Source.Game.Data
{
    public abstract class Visual : ScriptableObject
    {
        protected Visual() { }

        [Button("Find Missing Assets", 25)]
        public virtual void OnAssignMissingAssets() { }

        [Button("Update Asset References")]
        public void OnUpdateReferences(bool forceSave = true)
        {
        }

        protected void FindMissingAssetByFilter(ref AssetReference assetReference, string filter, string[] searchfolders = null)
        {
        }

        public static T FindAssetFromFilter<T>(string filter) where T : Object
        {
            var foundAsset = default(T);

            return foundAsset;
        }
        protected void FindSpriteAtlas(ref AssetReference spriteAtlasReference, AssetReference spriteReference, string assetName, string spriteFieldName)
        {
        }
    }
}
