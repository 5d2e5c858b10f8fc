/*
 * Sets up edge indicators. It creates one EdgeIndicatorFactory for the prefab with an initial size
 * of 10 and registers that instance. It then binds IEdgeIndicatorController to
 * EdgeIndicatorController, created eagerly with the inspector settings.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Game.UI.Overlay
{
    public sealed class EdgeIndicatorInstaller : MonoInstaller
    {
        [SerializeField]
        private EdgeIndicator _edgeIndicatorPrefab;
        [SerializeField]
        private RectTransform _canvas;
        [SerializeField]
        private Sprite _deathSprite;
        [SerializeField]
        private Sprite _pointerSprite;
        [SerializeField]
        private Sprite _shieldSprite;
        [SerializeField]
        private Sprite _healthSprite;
        [SerializeField]
        private Sprite _doubleDamageSprite;
        [SerializeField]
        private Sprite _invisibilitySprite;
        [SerializeField]
        private Sprite _bountySprite;
        [SerializeField]
        private bool _showPlayers;
        [SerializeField]
        private bool _showDeath;
        [SerializeField]
        private bool _showPickups;
        [SerializeField]
        private bool _showBounty;
        [SerializeField]
        private bool _showBomb;

        public override void InstallBindings(IContainer container)
        {
            // The factory is built here rather than by the container, so the prefab and the size
            // of 10 are fixed at install time.
            var edgeIndicatorFactory = new EdgeIndicatorFactory(_edgeIndicatorPrefab, 10);
            container.Bind<EdgeIndicatorFactory>().AsSingle<EdgeIndicatorFactory>(edgeIndicatorFactory);

            // The arguments are the transform and canvas, then seven sprites (death, pointer,
            // shield, health, double damage, invisibility, bounty), then five flags choosing which
            // kinds are shown (players, death, pickups, bounty, bomb).
            container.Bind<IEdgeIndicatorController>().AsSingle<EdgeIndicatorController>().WithArguments(
                _transform,
                _canvas,
                _deathSprite,
                _pointerSprite,
                _shieldSprite,
                _healthSprite,
                _doubleDamageSprite,
                _invisibilitySprite,
                _bountySprite,
                _showPlayers,
                _showDeath,
                _showPickups,
                _showBounty,
                _showBomb
            ).NonLazy();
        }
    }
}
