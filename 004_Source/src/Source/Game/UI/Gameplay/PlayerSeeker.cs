/*
 * A pooled object whose Create prepares it for reuse by clearing its ribbon trail and re-enabling
 * its renderers. Callers read the seeking delay and seeker type as read-only inspector values.
 */
using SYBEVAN.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Game.UI.Gameplay
{
    public sealed class PlayerSeeker : MonoPoolable
    {
        [SerializeField]
        private Renderer[] _renderers;
        [SerializeField]
        private RibbonTrial _trail;
        [SerializeField]
        private float _delayBeforeSeeking;
        [SerializeField]
        private PlayerSeekerType _playerSeekerType;

        public float DelayBeforeSeeking => _delayBeforeSeeking;
        public PlayerSeekerType PlayerSeekerType => _playerSeekerType;

        public override void Create()
        {
            base.Create();

            if (_trail != null)
            {
                _trail.Clear();
            }
            else
            {
                LogError($"PlayerSeeker {name} doesn't have a Trail set!");
            }

            SetRenderersEnabled(true);
        }

        /// <summary>
        /// Null entries in the renderer array are skipped with a logged error, so one bad slot does
        /// not stop the others from being toggled.
        /// </summary>
        public void SetRenderersEnabled(bool newEnabled)
        {
            for (int i = 0; i < _renderers.Length; ++i)
            {
                if (_renderers[i] != null)
                {
                    _renderers[i].enabled = newEnabled;
                }
                else
                {
                    LogError($"PlayerSeeker {name} contains a null renderer!");
                }
            }
        }
    }
}
