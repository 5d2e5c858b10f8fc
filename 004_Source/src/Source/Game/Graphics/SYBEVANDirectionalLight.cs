/*
 * A light that joins LightController only once the gameplay scene becomes visible. The base enable
 * logic is replaced by an empty OnEnable, so enabling the component neither caches values nor
 * registers the light. Initialize subscribes to the visibility signal. Its handler disables the
 * Unity light, copies the light's type and intensity into the base properties and registers with
 * LightController. OnDestroy runs the base removal and then unsubscribes.
 */
using SYBEVAN.DependencyInjection;
using Source.Game.Signals;

namespace Source.Game.Graphics
{
    public sealed class SYBEVANDirectionalLight : SYBEVANLight, IInitialize
    {
        // Injected
        private GameplaySceneVisibleSignal _gameplaySceneVisibleSignal;

        /// <summary>
        /// The signal arrives through this private property setter rather than through a
        /// constructor.
        /// </summary>
        [Inject]
        private GameplaySceneVisibleSignal GameplaySceneSignal
        {
            get { return _gameplaySceneVisibleSignal; }
            set { _gameplaySceneVisibleSignal = value; }
        }

        /// <summary>
        /// This must run after injection. If the signal is missing, the error is logged and the
        /// light is never registered.
        /// </summary>
        public void Initialize()
        {
            if (_gameplaySceneVisibleSignal != null)
            {
                _gameplaySceneVisibleSignal.Register(OnGameplaySceneVisible);
            }
            else
            {
                LogError("Gameplay Scene Visible Signal failed to be injected");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        
            if (_gameplaySceneVisibleSignal != null)
            {
                _gameplaySceneVisibleSignal.UnRegister(OnGameplaySceneVisible);
            }

            _gameplaySceneVisibleSignal = null;
        }
    
        /// <summary>
        /// Overriding with an empty body stops the base class from caching and registering on
        /// enable.
        /// </summary>
        protected override void OnEnable()
        {
        }

        private void OnGameplaySceneVisible()
        {
            if (_light != null)
            {
                // The Unity light is switched off because LightController takes care of this light
                // from here on. Its type and intensity are cached here, as the base OnEnable would.
                _light.enabled = false;
                LightType = _light.type;
                Intensity = _light.intensity;
            }
        
            // AddLight is called again on every firing of the signal.
            LightController.AddLight(this);
        }
    }
}
