using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using Source.Core.AssetBundleServices;
using UnityEngine;

namespace Source.Core.FTUE
{
    public class FTUEInstaller : MonoInstaller
    {
        [SerializeField]
        private FTUEOverlay _ftueOverlayPrefab;

        [SerializeField]
        private UICutout _ftueCutout;

        public override void InstallBindings(IContainer container)
        {
            // Signals
            container.BindSelf<FTUEStartedSignal>();
            // Non-lazy so Initialize runs and Instance is set before any FTUEActivatee wakes and
            // registers.
            container.BindSelf<FTUEStepChangedSignal>().NonLazy();
            container.BindSelf<FTUEEndedSignal>();

            // UI
            container.Bind<UICutout>().AsPrefab<UICutout>(_ftueCutout, true).NonLazy(); // Gets injected into the UI Controllers so it can be in the containers scope (prefab in hierarchy still)
            container.Bind<FTUEOverlay>().AsPrefab<FTUEOverlay>(_ftueOverlayPrefab, true).NonLazy(); // Same as above

            // Services
            container.BindSelf<FTUEService>();

            // Non-lazy, so the prompt is created at install time even if nothing requests it.
            container.Bind<DownloadAssetsPrompt>().AsSingle<DownloadAssetsPrompt>().NonLazy();
        }
    }
}
