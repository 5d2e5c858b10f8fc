/*
 * Contract for the play panel's controller; it adds nothing beyond Initialize.
 */
using SYBEVAN.DependencyInjection;
using UnityEngine;

namespace Source.Game.Home.Play
{
    public interface IPlayController : IInitialize
    {
    }
}
