/*
 * Data asset describing how an avatar looks. It holds in-game pawn and menu prefabs, a type icon,
 * animator controllers and a menu animator Avatar, and death audio events, with a separate event
 * for the local player's death. Assets are AssetReferences whose ObjectField attribute gives the
 * expected type, while audio events are held directly.
 */
using Source.Core.Attributes;
using Source.Core.Audio;
using Source.Game.Objects.Pawns.View;
using UnityEngine;

namespace Source.Game.Data
{
    [CreateAssetMenu(menuName = "Data/Avatar Visual")]
    public sealed class AvatarVisualData : VisualInfo
    {
        [Header("Game Assets")]
        [SerializeField, ObjectField(typeof(PawnView))]
        private AssetReference _inGamePrefab = default;

        [SerializeField, ObjectField(typeof(UI.Menus.MenuAvatar))]
        private AssetReference _menuPrefab = default;

        [SerializeField, ObjectField(typeof(Sprite))]
        private AssetReference _avatarTypeIcon = default;

        [Header("Menu Game Anim")]
        [SerializeField, ObjectField(typeof(RuntimeAnimatorController))]
        private AssetReference _menuAnimationController = default;

        [SerializeField, ObjectField(typeof(Avatar))]
        private AssetReference _menuAnimatorAvatar = default;

        [Header("In Game Anim")]
        [SerializeField, ObjectField(typeof(RuntimeAnimatorController))]
        private AssetReference _inGameAnimationController = default;

        [Header("Audio")]
        [SerializeField]
        private AudioEvent _deathAudio = default;

        [SerializeField]
        private AudioEvent _localPlayerDeathAudio = default;

        public AssetReference InGamePrefab => _inGamePrefab;
        public AssetReference MenuPrefab => _menuPrefab;
        public AudioEvent DeathAudio => _deathAudio;
        public AudioEvent LocalPlayerDeathAudio => _localPlayerDeathAudio;
        public AssetReference AvatarTypeIcon => _avatarTypeIcon;

        public override void OnAssignMissingAssets()
        {
        }
    }
}
