/*
 * Asks the player whether to download the remaining asset bundles once the tutorial-end signal
 * fires. The size comes from the asset bundle service, and the message is worded for cellular data
 * or for any other connection. Confirming sets a settings flag and fires the reload signal toward
 * the Boot scene. Cancelling dismisses the dialog and shows it again one frame later, so the
 * prompt keeps coming back until it is confirmed. The subscription made in the constructor stays
 * active until Dispose removes it.
 */
using System;
using System.Collections;
using SYBEVAN.DependencyInjection;
using UnityEngine;
using Source.Core.Connectivity;
using Source.Game.Settings;
using Source.Core.FTUE;

namespace Source.Core.AssetBundleServices
{

    public sealed class DownloadAssetsPrompt : IDisposable
    {
        private static readonly string ConfirmText = "Ok";
        private static readonly string CancelText = "Cancel";
        private static readonly string MessageCellular = "You are about to download {0}Mb of Armajet content using your cellular data.";
        private static readonly string MessageWifi = "You are about to download {0}Mb of Armajet content.";
        private static readonly string Title = "Download Remaining Assets";

        private ResourceSettings _resourceSettings;
        private FTUEEndedSignal _tutorialEnded;
        private IAssetBundleService _assetBundleService;
        private ApplicationReloadSignal _applicationReloadSignal;
        private ICoroutine _oroutineService;

        public DownloadAssetsPrompt(ApplicationReloadSignal applicationReload, ResourceSettings resourceSettings, FTUEEndedSignal tutorialEnded, IAssetBundleService assetBundleService, ICoroutine coroutine)
        {
            _applicationReloadSignal = applicationReload;
            _resourceSettings = resourceSettings;
            _tutorialEnded = tutorialEnded;
            _assetBundleService = assetBundleService;
            _oroutineService = coroutine;
            _tutorialEnded.Event += OnTutorialEnded;
        }

        public void Dispose()
        {
            _tutorialEnded.Event -= OnTutorialEnded;
            _resourceSettings = null;
            _tutorialEnded = null;
            _applicationReloadSignal = null;
            _oroutineService = null;
        }

        private IEnumerator RestartPopup()
        {
            PlatformDialog.Dismiss();
            yield return null;
            OnTutorialEnded();
        }

        private void OnTutorialEnded()
        {
            var delta = _assetBundleService.GetDeltaDownloadSizeFromInstall();
            var msg = Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork
                ? MessageCellular
                : MessageWifi;
            // Integer division by 1,048,576 truncates to whole megabytes: 5,500,000 bytes shows as
            // 5, and anything under one megabyte shows as 0.
            msg = string.Format(msg, delta / (1024 * 1024));
            // The labels are set before Show so the OK/Cancel dialog uses the Ok and Cancel texts.
            PlatformDialog.SetButtonLabel(ConfirmText, CancelText);
            PlatformDialog.Show(Title, msg, PlatformDialog.Type.OKCancel, OnConfirmDownload, OnCancelDownload);
        }

        private void OnConfirmDownload()
        {
            _resourceSettings.DownloadRemainingAssets = true;
            // The null-conditional call skips the reload when no reload signal is held, which
            // leaves only the flag set.
            _applicationReloadSignal?.Fire(SceneLocation.Boot);
        }

        private void OnCancelDownload()
        {
            _oroutineService.StartCoroutine(RestartPopup());
        }
    }
}
