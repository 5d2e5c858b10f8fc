using System.Collections.Generic;
using SYBEVAN.DependencyInjection;
using Source.Game.Cameras;

namespace Source.Game.Graphics
{
    /// <summary>
    /// Keeps the lights that take part in the scene's lighting. Lights register themselves when
    /// they are enabled and leave when they are destroyed or switched off.
    /// </summary>
    public sealed class LightController : ILightController
    {
        private static readonly List<ILight> _lights = new List<ILight>();

        [DelayInject] public ISceneCameras SceneCameras { get; set; }

        public static void AddLight(ILight light)
        {
            if (light != null && !_lights.Contains(light))
            {
                _lights.Add(light);
            }
        }

        public static void RemoveLight(ILight light)
        {
            _lights.Remove(light);
        }
    }
}
