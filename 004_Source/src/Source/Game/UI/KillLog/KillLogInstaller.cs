/*
 * Registers the scene's ScrollingKillLog instance as a singleton so it can be injected, and a
 * KillLogController built from the four inspector icons. The icon order must match the
 * controller's constructor.
 */
using Source.Game.UI.KillLog;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Game.UI.KillLog
{
    public class KillLogInstaller : MonoInstaller
    {
        [SerializeField] private ScrollingKillLog _killLog;
        [SerializeField] private Sprite _deathIcon;
        [SerializeField] private Sprite _killStreakIcon;
        [SerializeField] private Sprite _invisibilityIcon;
        [SerializeField] private Sprite _doubleDamageIcon;
        
        public override void InstallBindings(IContainer container)
        {
            container.Bind<ScrollingKillLog>().AsSingle<ScrollingKillLog>(_killLog);
            container.Bind<KillLogController>().AsSingle<KillLogController>().WithArguments(_deathIcon, _killStreakIcon, _invisibilityIcon, _doubleDamageIcon).NonLazy();
        }
    }
}
