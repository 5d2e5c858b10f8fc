/*
 * Keeps one WeaponCard under this object. Initialize spawns it from the injected factory, parents
 * it, and shows or hides it by the inspector flag; OnDestroy gives it back to the factory.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using UnityEngine;

namespace Source.Game.UI
{
    public sealed class WeaponCardInstantiator : SYBEVANBehaviour, IInitialize
    {
        [Inject]
        public WeaponCardFactory WeaponCardFactory
        {
            get => _weaponCardFactory;
            set => _weaponCardFactory = value;
        }

        private WeaponCardFactory _weaponCardFactory;
        private WeaponCard _weaponCardView;
        [SerializeField]
        private bool _displayOnInit;

        public void Initialize()
        {
            _weaponCardView = _weaponCardFactory.Spawn();
            // Passing false keeps the card's local position, rotation and scale as they are under
            // the new parent.
            _weaponCardView.Transform.SetParent(Transform, false);
            _weaponCardView.Display(_displayOnInit);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _weaponCardFactory.Despawn(_weaponCardView);
        }
    }
}
