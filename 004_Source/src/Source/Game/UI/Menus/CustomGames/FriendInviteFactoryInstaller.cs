/*
 * Registers one shared FriendInviteEntryFactory in the container, built from the serialized
 * FriendInviteEntry and the argument 0.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using Source.Game.UI.InviteFriends;
using UnityEngine;

namespace Source.Game.UI.Menus.CustomGames
{
    public sealed class FriendInviteFactoryInstaller : MonoInstaller
    {
        [SerializeField]
        private FriendInviteEntry _friendInviteEntry;

        public override void InstallBindings(IContainer container)
        {
            container.Bind<FriendInviteEntryFactory>().AsSingle().WithArguments(_friendInviteEntry, 0);
        }
    }
}
