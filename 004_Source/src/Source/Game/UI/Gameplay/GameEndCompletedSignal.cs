/*
 * Parameterless signal fired by GameEnd when its end-of-round panel completes.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Gameplay
{
    public class GameEndCompletedSignal : Signal { }
}
