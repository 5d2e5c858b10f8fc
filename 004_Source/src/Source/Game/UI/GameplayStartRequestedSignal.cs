/*
 * Declares a payload-less signal type with an explicit empty constructor.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI
{
    public class GameplayStartRequestedSignal : Signal
    {
        public GameplayStartRequestedSignal()
        {
        }
    }
}
