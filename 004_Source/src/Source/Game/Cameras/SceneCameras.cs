/*
 * Exposes the UI camera and the scene camera set in the inspector through ISceneCameras. Awake
 * logs an error for each reference left unset, and OnDestroy clears both.
 */
using SYBEVAN;
using UnityEngine;

namespace Source.Game.Cameras
{
    public sealed class SceneCameras : SYBEVANBehaviour, ISceneCameras
    {
        [SerializeField]
        private Camera _uiCamera = null;

        [SerializeField]
        private Camera _sceneCamera = null;

        public Camera UICamera => _uiCamera;
        public Camera SceneCamera => _sceneCamera;

        protected override void Awake()
        {
            base.Awake();

            // This only logs; the properties still return null, so callers must handle an unset
            // camera.
            if(_uiCamera == null)
            {
                LogError("UICamera reference not set! GameObject: {0}", name);
            }

            if(_sceneCamera == null)
            {
                LogError("Scene camera reference not set! GameObject: {0}", name);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _uiCamera = null;
            _sceneCamera = null;
        }
    }
}
