/*
 * A data asset, created from the Data/Player Attachments menu, that bundles inspector-assigned
 * prefab references for the UI and visual pieces attached to a player. Each serialized field is
 * exposed through a read-only expression-bodied property, so code can read the prefabs but not
 * reassign them at runtime.
 */
using Source.Game.Objects;
using Source.Game.UI.Overlay;
using Source.Game.VisualEffects.Player;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Player
{
    [CreateAssetMenu(menuName = "Data/Player Attachments")]
    public sealed class PlayerAttachements : ScriptableObject
    {
        [SerializeField]
        private AliasName _aliasNamePrefab;
        [SerializeField]
        private PlayerChatUI _chatMessagePrefab;
        /// <summary>
        /// Holds a single prefab despite the plural field name, and is read through
        /// FuelGaugePrefab.
        /// </summary>
        [SerializeField]
        private FuelGauge _fuelGaugePrefabs;
        [SerializeField]
        private AmmoCircle _ammoCirclePrefab;
        [SerializeField]
        private SpawnIndicator _spawnIndicatorPrefab;
        [SerializeField]
        private StuckIndicator _stuckIndicatorPrefab;
        [SerializeField]
        private ActorShadow _actorShadowPrefab;
        [SerializeField]
        private MoveRing _moveRingPrefab;
        [SerializeField]
        private HealthBarMeter _healthBarMeterPrefab;
        /// <summary>
        /// Exposed as CellCounter, without the Prefab suffix that the other properties use.
        /// </summary>
        [SerializeField]
        private CellCounter _cellCounter;

        public AliasName AliasNamePrefab => _aliasNamePrefab;
        public PlayerChatUI ChatMessagePrefab => _chatMessagePrefab;
        public FuelGauge FuelGaugePrefab => _fuelGaugePrefabs;
        public AmmoCircle AmmoCirclePrefab => _ammoCirclePrefab;
        public SpawnIndicator SpawnIndicatorPrefab => _spawnIndicatorPrefab;
        public StuckIndicator StuckIndicatorPrefab => _stuckIndicatorPrefab;
        public ActorShadow ActorShadowPrefab => _actorShadowPrefab;
        public MoveRing MoveRingPrefab => _moveRingPrefab;
        public HealthBarMeter HealthBarMeterPrefab => _healthBarMeterPrefab;
        public CellCounter CellCounter => _cellCounter;
    }
}
