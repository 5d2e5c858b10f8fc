using System.Collections;

namespace Source.Core.AssetBundleServices
{
    public abstract class AssetBundleAsyncOperation : IEnumerator
    {
        #region Protected Fields
        protected float _currentSize;
        #endregion

        #region Public Access
        public bool IsDownloading { get; set; }

        public float DownloadRate { get; set; }

        public float DownloadSize { get; set; }

        #endregion

        #region Intrefaces
        public object Current => null;

        public virtual bool MoveNext()
        {
            return !IsDone();
        }

        public void Reset()
        {

        }

        public bool IsSimulatedDownloadComplete()
        {
            var hasCompletedDownload = false;
#if !UNITY_EDITOR && (UNITY_ANDROID || UNITY_IOS)
            hasCompletedDownload = true;
#else
            // Elsewhere the download is simulated: DownloadSize comes in at DownloadRate per
            // second of frame time, and without a simulated download it is complete at once.
            if (IsDownloading)
            {
                _currentSize += DownloadRate * UnityEngine.Time.deltaTime;
                hasCompletedDownload = _currentSize >= DownloadSize;
            }
            else
            {
                hasCompletedDownload = true;
            }
#endif
            return hasCompletedDownload;
        }
        #endregion

        #region Public Methods
        public abstract bool IsDone();
        #endregion
    }
}
