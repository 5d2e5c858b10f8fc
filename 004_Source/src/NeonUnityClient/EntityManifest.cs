using UnityEngine;

namespace NeonUnityClient
{
    /// <summary>
    /// The client's list of entity assets, indexed by spawn ID, so each networked entity finds the
    /// facade prefab it is shown with.
    /// </summary>
    [CreateAssetMenu(fileName = "EntityManifest", menuName = "Neon/EntityManifest")]
    public class EntityManifest : ScriptableObject
    {
        public EntityAsset[] Entities;
    }
}
