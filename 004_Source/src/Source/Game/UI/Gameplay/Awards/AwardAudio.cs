/*
 * Serializable record that pairs an AwardMedalType with two AudioEvent fields, MedalAudio and
 * VoiceAudio.
 */
using System;
using NorviRio.Core;
using Source.Core.Audio;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Awards
{
    [Serializable]
    public struct AwardAudio
    {
        public AwardMedalType MedalType;

        public AudioEvent MedalAudio;
        public AudioEvent VoiceAudio;
    }
}
