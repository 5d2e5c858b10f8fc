/*
 * Holds an ICameraController that the dependency container supplies through the [Inject] setter.
 * Initialize logs an error if no controller has arrived by then, and OnDestroy drops the
 * reference.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;

namespace Source.Game.Cameras
{
    public sealed class CameraControllerInjector : SYBEVANBehaviour, IInitialize
    {
        private ICameraController _cameraController;

        [Inject]
        public ICameraController CameraController
        {
            set => _cameraController = value;
            get => _cameraController;
        }

        public void Initialize()
        {
            // A null here means nothing reached the setter before Initialize ran.
            if (_cameraController == null)
            {
                LogError("CameraController failed to inject into CameraInjector!");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _cameraController = null;
        }
    }
}
