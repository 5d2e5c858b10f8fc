/*
 * Pickup facade that can blow up: Explode hides the pickup and, when an explosion effect is
 * assigned, plays it at the pickup's position through the visual effect service.
 */
using SYBEVAN.DependencyInjection;
using Source.Game.VisualEffects;
using Source.Game.Data;
using UnityEngine;

namespace Source.Game.Objects.Other.Client
{
    public class BombPickupFacade : NeonPickupFacade
    {
        private IVisualEffectService _visualEffectService;

        [SerializeField] private VisualEffectData Explosion;

        [Inject] public IVisualEffectService VisualEffectService
        {
            set => _visualEffectService = value;
        }

        public void Explode()
        {
            gameObject.SetActive(false);

            if(Explosion != null)
            {
                _visualEffectService.Play(Explosion, _transform.position, false, false);
            }
        }
    }
}
