/*
 * Data asset for one pickup type: the SpawnItemType it describes, a display name, a preview object
 * reference typed as ScheduledPickupObject, and audio events for spawn, drop, grab and despawn.
 * Unlike most data assets here, it derives from Visual directly rather than from VisualInfo.
 */
using NorviRio.Core;
using Source.Core.Attributes;
using Source.Core.Audio;
using Source.Game.Objects.Pickups;
using UnityEngine;

namespace Source.Game.Data
{
    [CreateAssetMenu(menuName = "Data/Pickup Visual")]
    public sealed class PickupVisualData : Visual
    {
        [SerializeField]
        private SpawnItemType _pickUpType = default;

        [SerializeField]
        private string _name = default;

        /// <summary>
        /// This field is public as well as serialized, so it can be read or replaced without going
        /// through the PickupPreviewObject property.
        /// </summary>
        [SerializeField, ObjectField(typeof(ScheduledPickupObject))]
        public AssetReference _pickupPreviewObject = default;

        [SerializeField]
        private AudioEvent _pickupSpawned = default;

        [SerializeField]
        private AudioEvent _pickupDropped = default;

        [SerializeField]
        private AudioEvent _pickupGrabbed = default;

        [SerializeField]
        private AudioEvent _pickupDespawned = default;

        public SpawnItemType PickupType => _pickUpType;
        public string Name => _name;
        public AssetReference PickupPreviewObject => _pickupPreviewObject;
        public AudioEvent PickupSpawned => _pickupSpawned;
        public AudioEvent PickupDropped => _pickupDropped;
        public AudioEvent PickupGrabbed => _pickupGrabbed;
        public AudioEvent PickupDespawned => _pickupDespawned;

        public override void OnAssignMissingAssets()
        {
        }
    }
}
