/*
 * Activates the Google Play Games platform for Unity's Social API, then registers
 * SocialPlatformService as the single, non-lazy IPlatformService. Activation happens first in
 * InstallBindings, before the service is registered; the service reads Social.localUser and starts
 * authenticating when it is constructed.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using UnityEngine;
using GooglePlayGames;

namespace Source.Core.Platform
{
    public sealed class PlatformInstaller : MonoInstaller
    {
        [SerializeField]
        private bool _authenticateFakeEditorUser;

        [SerializeField]
        private string _fakeUserEditorID;

        public override void InstallBindings(IContainer container)
        {
            PlayGamesPlatform.Activate();
            // NonLazy, so the service is created, and authentication started, without waiting for
            // a consumer to request it.
            container.Bind<IPlatformService>().AsSingle<SocialPlatformService>().NonLazy();
        }
    }
}
