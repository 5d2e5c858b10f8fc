/*
 * Service that loads visual effect data and exposes the effects as a read-only collection. It
 * plays an effect at a local position, with or without a rotation. AssetsLoaded reports when the
 * assets are loaded. In both Play overloads, isLocalPlayer and isEnemy default to false.
 */
using Source.Game.Data;
using System;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Source.Game.VisualEffects
{
    public interface IVisualEffectService : IDisposable
    {
        /// <summary>
        /// Event fired when the assets are loaded
        /// </summary>
        event VisualEffectAssetsLoadedHandler AssetsLoaded;

        void LoadVisualEffects();
        ReadOnlyCollection<VisualEffectData> Effects { get; }

        void Play(VisualEffectData visualEffect, Vector3 localPosition, bool isLocalPlayer = false, bool isEnemy = false);

        void Play(VisualEffectData visualEffect, Vector3 localPosition, Quaternion rotation, bool isLocalPlayer = false, bool isEnemy = false);

        /// <summary>
        /// Takes a single effect, unlike LoadVisualEffects, which takes no arguments.
        /// </summary>
        void Load(VisualEffectData visualEffect);
    }
}
