/*
 * Binds the omni menu's state signal, the menu prefab, and factories for friend and inbox entries,
 * each factory built from its serialized entry prefab.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Game.UI.OmniMenu
{
    public class OmniMenuInstaller : MonoInstaller
    {
        [SerializeField] private OmniMenu _prefab;

        [SerializeField] private FriendEntry _friendEntry;

        [SerializeField] private InboxEntry _inboxEntry;

        public override void InstallBindings(IContainer container)
        {
            // Binds the signal class to itself so InboxList and OmniMenu can have it injected.
            container.BindSelf<OmniMenuStateSignal>();

            container.Bind<OmniMenu>().AsPrefab(_prefab, false).NonLazy();

            container.Bind<FriendEntryFactory>().AsSingle()
                     .WithArguments(_friendEntry, 0);

            container.Bind<InboxEntryFactory>().AsSingle()
                     .WithArguments(_inboxEntry, 0);
        }
    }
}
