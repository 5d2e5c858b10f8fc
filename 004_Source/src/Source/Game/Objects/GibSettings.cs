/*
 * A ScriptableObject asset, made from the Data menu, that serializes and exposes a list of Gib3d
 * prefabs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Source.Game.Objects
{
    [CreateAssetMenu(menuName = "Data/Gib Settings")]
    public sealed class GibSettings : ScriptableObject
    {
        [SerializeField]
        List<Gib3d> _gibPrefabs;

        public List<Gib3d> GibPrefabs => _gibPrefabs;
    }
}
