/*
 * Per-player effect that can be shown or hidden, given an alpha driven by an integer amount, and
 * parented to a transform.
 */
using Source.Game.Data;
using SYBEVAN.DependencyInjection;
using System;
using UnityEngine;

namespace Source.Game.VisualEffects.Player
{
    public interface IPlayerVisualEffect : IInitialize, IDisposable
    {
        void Display(bool show, bool isLocalPlayer);

        void ChangeAlpha(int currentAmount);

        void Parent(Transform transform);
    }
}
