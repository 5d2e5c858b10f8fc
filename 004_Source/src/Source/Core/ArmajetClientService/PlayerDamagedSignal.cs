using NorviRio.Core;

using Neon.Core.GameEngine;
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
    // attacker,victim,damageType,damage
    public class PlayerDamagedSignal : Signal<BasePlayerController, BasePlayerController, GameEntity, int>
    {

    }
}
