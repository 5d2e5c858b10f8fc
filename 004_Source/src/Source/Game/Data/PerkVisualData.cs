/*
 * Data asset for a perk's presentation in two forms, normal and blueprint. It holds menu and
 * blueprint model prefabs, card sprites and a card sprite atlas, outlines, ready and deploy audio,
 * photo settings for each form and an opacity threshold for the blueprint. Asset fields are
 * AssetReferences typed through ObjectField, while audio and photo settings are referenced
 * directly.
 */
using Source.Core.Attributes;
using Source.Core.Audio;
using Source.Game.UI.PhotoStudio;
using System;
using UnityEngine;
using UnityEngine.U2D;

namespace Source.Game.Data
{
    [CreateAssetMenu(menuName = "Data/Perk Visual")]
    public sealed class PerkVisualData : VisualInfo
    {
        [Header("Game Assets")]
        [SerializeField, ObjectField(typeof(UI.Menus.MenuModelView))]
        private AssetReference _menuPrefab = default;

        [SerializeField, ObjectField(typeof(UI.Menus.MenuModelView))]
        private AssetReference _blueprintPrefab = default;

        [Header("UI")]
        [SerializeField, ObjectField(typeof(Sprite))]
        private AssetReference _card = default;

        [SerializeField, ObjectField(typeof(SpriteAtlas))]
        private AssetReference _cardSpriteAtlas = default;

        [SerializeField, ObjectField(typeof(Sprite))]
        private AssetReference _cardBackground = default;

        [SerializeField, ObjectField(typeof(Sprite))]
        private AssetReference _outline = default;

        [SerializeField, ObjectField(typeof(Sprite))]
        private AssetReference _blueprintOutline = default;

        /// <summary>
        /// Ready and deploy each have an effect sound and a voice-over sound, set separately.
        /// </summary>
        [Header("Audio")]
        [SerializeField]
        private AudioEvent _readyEffectAudio = default;

        [SerializeField]
        private AudioEvent _readyVOAudio = default;

        [SerializeField]
        private AudioEvent _deployEffectAudio = default;

        [SerializeField]
        private AudioEvent _deployVOAudio = default;

        /// <summary>
        /// There is one PhotoSettingsData per form, matching the normal and blueprint prefabs
        /// above.
        /// </summary>
        [Header("Settings")]
        [SerializeField]
        private PhotoSettingsData _normalPhotoSettings = default;

        [SerializeField]
        private PhotoSettingsData _blueprintPhotoSettings = default;

        /// <summary>
        /// Range limits inspector edits to 0..1 with a default of 0.2; the getter returns the value
        /// as stored.
        /// </summary>
        [SerializeField, Range(0f, 1f)]
        private float _blueprintOpacityThreshold = 0.2f;

        public AssetReference MenuPrefab => _menuPrefab;
        public AssetReference BlueprintPrefab => _blueprintPrefab;

        public AssetReference Card => _card;
        public AssetReference CardSpriteAtlas => _cardSpriteAtlas;
        public AssetReference CardBackground => _cardBackground;
        public AssetReference Outline => _outline;
        public AssetReference BlueprintOutline => _blueprintOutline;

        public AudioEvent ReadyEffectAudio => _readyEffectAudio;
        public AudioEvent ReadyVOAudio => _readyVOAudio;
        public AudioEvent DeployEffectAudio => _deployEffectAudio;
        public AudioEvent DeployVOAudio => _deployVOAudio;
        public PhotoSettingsData NormalPhotoSettings => _normalPhotoSettings;
        public PhotoSettingsData BlueprintPhotoSettings => _blueprintPhotoSettings;
        public float BlueprintOpacityThreshold => _blueprintOpacityThreshold;

        public override void OnAssignMissingAssets()
        {
        }
    }
}
