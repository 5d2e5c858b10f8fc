/*
 * Declares callback types for effect completion and an interface for spawning at a surface point.
 * The squib and pod delegates pass back the finished instance. SpawnAnimationCompleteHandler and
 * VisualEffectAssetsLoadedHandler take no arguments.
 */
using SYBEVAN.DependencyInjection;
using Source.Game.Util;
using Source.Game.VisualEffects.Player;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;
using Color = UnityEngine.Color;

namespace Source.Game.VisualEffects
{
    public delegate void BloodBurtAnimationComplete(BloodSquib squib);
}
namespace Source.Game.VisualEffects
{
    public delegate void DespawnAnimationComplete(SpawnPod instance);
}
namespace Source.Game.VisualEffects
{
    /// <summary>
    /// Delegate fired when the spawn animation is complete
    /// </summary>
    public delegate void SpawnAnimationCompleteHandler();
}
namespace Source.Game.VisualEffects
{
    public interface IPawnSpawnController : IInitialize, IDisposable
    {
        /// <summary>
        /// Takes a 2D position and a normal vector. IPawnSpawnController also inherits IInitialize
        /// and IDisposable.
        /// </summary>
        void Spawn(Vector2 position, Vector2 normal);
    }
}
namespace Source.Game.VisualEffects
{
    public delegate void VisualEffectAssetsLoadedHandler();
}
