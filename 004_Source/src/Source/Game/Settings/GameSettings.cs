/*
 * Groups the game's tuning data into one ScriptableObject asset, with a serialized field and a
 * read-only property for each of its eight settings groups. It has no CreateAssetMenu attribute,
 * so its instances are not made from that menu.
 */
using UnityEngine;

namespace Source.Game.Settings
{
    public sealed class GameSettings : ScriptableObject
    {
        [SerializeField] private CameraSettings      _cameraSettings;
        [SerializeField] private PlayerSettings      _playerSettings;
        [SerializeField] private GameplaySettings    _gameplaySettings;
        [SerializeField] private ProjectileSettings  _projectileSettings;
        [SerializeField] private AnimationSettings   _animationSettings;
        [SerializeField] private GameplayUISettings  _gameplayUISettings;
        [SerializeField] private MenuSettings        _menuSettings;
        [SerializeField] private EmissionRateSettings _emissionRateSettings;
        
        public CameraSettings   CameraSettings      => _cameraSettings;
        /// <summary>
        /// PlayerSettings and ProjectileSettings are structs, so these getters return copies.
        /// </summary>
        public PlayerSettings   PlayerSettings      => _playerSettings;
        public GameplaySettings GameplaySettings    => _gameplaySettings;
        public ProjectileSettings   ProjectileSettings  => _projectileSettings;
        public AnimationSettings    AnimationSettings   => _animationSettings;
        public GameplayUISettings   GameplayUISettings  => _gameplayUISettings;
        public MenuSettings     MenuSettings        => _menuSettings;
        public EmissionRateSettings EmissionRateSettings => _emissionRateSettings;
    }
}
