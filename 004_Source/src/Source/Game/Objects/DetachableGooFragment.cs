/*
 * Goo particle effect that stops emitting when detached, so live particles finish in place; on
 * attach it snaps to its new parent's origin at unit scale and plays again.
 */
using UnityEngine;

namespace Source.Game.Objects
{
    public class DetachableGooFragment : DetachableBase
    {
        [SerializeField] private ParticleSystem _particleSystem;
        protected override void DetachImplementation()
        {
            _particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        protected override void AttachImplementation(Transform t)
        {
            _transform.localPosition = Vector3.zero;
            _transform.localScale = Vector3.one;
            _particleSystem.Play();
        }
    }
}
