/*
 * Exposes two cameras, one for the scene and one for UI.
 */
namespace Source.Game.Cameras
{
    public interface ISceneCameras
    {
        UnityEngine.Camera SceneCamera { get; }
        UnityEngine.Camera UICamera { get; }
    }
}
