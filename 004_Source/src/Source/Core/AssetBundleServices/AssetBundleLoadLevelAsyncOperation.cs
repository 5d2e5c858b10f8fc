/*
 * Loads a scene either after a bundle download coroutine finishes or from a bundle already loaded.
 * The routine constructor leaves the inherited _operation empty, and IsDone starts
 * SceneManager.LoadSceneAsync once the simulated download is complete and the routine has stopped;
 * the bundle constructor starts the load at once when a bundle is given. Either way IsDone is true
 * only when the scene operation itself reports done.
 */
using SYBEVAN;
using UnityEngine.SceneManagement;

namespace Source.Core.AssetBundleServices
{
    public sealed class AssetBundleLoadLevelAsyncOperation : LoadLevelAsyncOperation
    {
        #region Private Fields
        private string _sceneName;
        private SYBEVANCoroutine _sceneDownloadRoutine;
        private LoadedAssetBundle _bundle;
        private bool _additive;
        private bool _sceneActivation;
        #endregion

        #region Constructor
        public AssetBundleLoadLevelAsyncOperation(
            SYBEVANCoroutine downloadBundleRoutine,
            string sceneName,
            bool additive,
            bool allowSceneActivation)
        {
            _sceneDownloadRoutine = downloadBundleRoutine;
            _sceneName = sceneName;
            _additive = additive;
            _sceneActivation = allowSceneActivation;
        }

        public AssetBundleLoadLevelAsyncOperation(
            LoadedAssetBundle bundle,
            string sceneName,
            bool additive,
            bool allowSceneActivation)
        {
            // _additive and _sceneActivation are kept for the deferred load in IsDone.
            _bundle = bundle;
            _sceneName = sceneName;
            _additive = additive;
            _sceneActivation = allowSceneActivation;
            if (_bundle != null)
            {
                _operation = SceneManager.LoadSceneAsync(_sceneName, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
                if (_operation != null)
                {
                    // With activation off, Unity holds the operation short of done, so IsDone
                    // stays false until allowSceneActivation is set true.
                    _operation.allowSceneActivation = allowSceneActivation;
                }
            }
        }
        #endregion

        #region Override Methods
        public override bool IsDone()
        {
            // A null routine counts as finished, so the bundle constructor given a null bundle
            // still starts the load here on the first complete poll.
            var isDone = IsSimulatedDownloadComplete() && (_sceneDownloadRoutine == null || !_sceneDownloadRoutine.IsRunning);
            // Starts the load at most once; afterwards _operation is set and this branch is
            // skipped.
            if (_operation == null && isDone)
            {
                _operation = SceneManager.LoadSceneAsync(_sceneName, _additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
                if (_operation != null)
                {
                    _operation.allowSceneActivation = _sceneActivation;
                }
            }

            isDone = isDone && _operation != null && _operation.isDone;
            return isDone;
        }
        #endregion
    }
}
