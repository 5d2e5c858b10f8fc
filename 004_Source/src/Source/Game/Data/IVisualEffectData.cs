/*
 * Read-only data for a visual effect: ID, name, looping flag, audio event, sub-emitter list and an
 * animated point light for explosions.
 */
using UnityEngine;
using System.Collections.Generic;
using Source.Core.Audio;
using Source.Core.Users;
using Source.Game.Graphics;
using NorviRio.Core;

namespace Source.Game.Data
{
    public interface IVisualEffectData
    {
        int ID { get; }
        bool Looping { get; }
        string Name { get; }
        AudioEvent AudioEvent { get; }
        List<SubEmitterData> Emitters { get; }
        AnimatedPointLight ExplosionLight { get; }
    }
}
