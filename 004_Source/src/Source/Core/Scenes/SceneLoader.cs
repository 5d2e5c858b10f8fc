/*
 * Switches Unity scenes one load at a time through a coroutine, tracking the previous scene name,
 * raising SceneLoaded and SceneChanged, and reporting start and finish to telemetry. LoadScene and
 * LoadMenuScene both drop a request while _loadRoutine is running, so that field acts as the
 * guard. Additive loads go through the Transition scene, which is merged into the target. Single
 * loads fade first and then replace every open scene. The application reload signal stops any
 * running load and starts either a boot load or a home-menu load.
 */
using SYBEVAN.Logging;
using SYBEVAN.DependencyInjection;
using SYBEVAN;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Source.Game.UI.Signals;
using Source.Game.UI.Menus;
using Source.Core.Connectivity;
using Source.Core.Debugging;
using Source.Core.ThirdParty.Telemetry;
using Source.Core.FTUE;

namespace Source.Core.Scenes
{
    public sealed class SceneLoader : ISceneLoader, IDisposable
    {
        private ISBMLog _logger = null;
        private ICoroutine _coroutine = null;
        /// <summary>
        /// Starts as the boot scene name and is overwritten with the active scene's name at the
        /// start of every load.
        /// </summary>
        private string _previousSceneName = string.Empty;
        private ApplicationReloadSignal _reloadSignal = null;
        /// <summary>
        /// Cleared at the end of LoadSceneAsync, so it is non-null only while a load started here
        /// may still be running.
        /// </summary>
        private SYBEVANCoroutine _loadRoutine = null;
        private RequestActiveMenuSignal _setActiveMenuSignal = null;
        private StartScreenContext _startScreen = null;
        

        [Inject] private Overlay Overlay { get; set; }
        [Inject] private TelemetryService TelemetryService { get; set; }


        public event SceneLoadedHandler SceneLoaded;
        public event SceneChangedHandler SceneChanged;

        public SceneLoader(ISBMLog logger, ICoroutine coroutine, StartScreenContext startScreen, ApplicationReloadSignal applicationReload, RequestActiveMenuSignal setActiveMenuSignal)
        {
            _logger = logger;
            _coroutine = coroutine;
            _reloadSignal = applicationReload;
            _setActiveMenuSignal = setActiveMenuSignal;
            _previousSceneName = SceneNames.Boot;
            _startScreen = startScreen;

            if (_coroutine == null)
            {
                _logger.LogError("Coroutine reference not found!");
            }

            if( _reloadSignal != null )
            {
                _reloadSignal.Event += OnApplicationReload;
            }

            if( _setActiveMenuSignal == null )
            {
                _logger.LogError("Set active menu signal not found!");
            }
        }

        public bool IsLoading { get; private set; }

        public void Dispose()
        {
            if(_reloadSignal != null )
            {
                _reloadSignal.Event -= OnApplicationReload;
            }

            if(_loadRoutine != null && _loadRoutine.IsRunning )
            {
                _loadRoutine.Stop();
            }

            _logger = null;
            _coroutine = null;
            _setActiveMenuSignal = null;
            _loadRoutine = null;
            _reloadSignal = null;
        }

        #region ISceneLoader impl
        public void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // Scene is already active
            bool ignore = mode == LoadSceneMode.Additive && SceneManager.GetActiveScene().name == sceneName;

            if (_coroutine != null)
            {
                // A request made while another load is running is dropped, not queued.
                if (_loadRoutine == null || !_loadRoutine.IsRunning)
                {
                    if( !ignore )
                    {
                        _loadRoutine = _coroutine.SYBEVANStartCoroutine(LoadSceneAsync(sceneName, mode));
                    }
                }
            }
        }

        /// <summary>
        /// Additive mode loads Transition, makes it active, then loads the target. MergeScenes
        /// moves Transition's objects into the target and removes Transition. The target is then
        /// activated, faded in, and the previous scene is unloaded. Single mode fades first and
        /// lets the single-mode load replace every open scene.
        /// </summary>
        private IEnumerator LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            Scene currentScene = SceneManager.GetActiveScene();
            _previousSceneName = currentScene.name;

            IsLoading = true;

            DateTime start = DateTime.Now;
            TelemetryService.StartSceneLoad(_previousSceneName, sceneName);

            
            if ( mode == LoadSceneMode.Additive )
            {
                yield return SceneManager.LoadSceneAsync(SceneNames.Transition, LoadSceneMode.Additive);
                Scene tempScene = SceneManager.GetSceneByName(SceneNames.Transition);
                SceneManager.SetActiveScene(tempScene);

                yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
                currentScene = SceneManager.GetSceneByName(sceneName);

                SceneManager.MergeScenes(tempScene, currentScene);
                SceneManager.SetActiveScene(currentScene);

                yield return FadeOut(sceneName);

                // The previous scene is kept only when it was Boot and no FTUE is active; any
                // other previous scene is unloaded after the fade.
                if(FTUEService.Instance?.IsActive == true || _previousSceneName != SceneNames.Boot )
                {
                    yield return SceneManager.UnloadSceneAsync(_previousSceneName);
                }
            }
            else
            {
                yield return FadeOut(sceneName);

                yield return SceneManager.LoadSceneAsync(sceneName, mode);
                currentScene = SceneManager.GetSceneByName(sceneName);
            }

            SceneChanged?.Invoke(_previousSceneName, currentScene.name);

            _loadRoutine = null;
            IsLoading = false;

            // Elapsed wall-clock time in whole milliseconds; the cast truncates, so 2.3456 s
            // reports 2345.
            TelemetryService.CompleteSceneLoad(_previousSceneName, currentScene.name, (int)(DateTime.Now - start).TotalMilliseconds);
            _logger.Log("Switched scenes: Old: {0} New: {1}", _previousSceneName, currentScene.name);

        }

        /// <summary>
        /// Waits four frames, raises SceneLoaded with the previous and target names, then waits the
        /// overlay's fade time in unscaled real time, so a zero Time.timeScale does not stall it.
        /// In single mode this runs before the target loads, and in additive mode after.
        /// </summary>
        private IEnumerator FadeOut(string sceneName)
        {
            // Wait 4 frames
            // this will allow all referecnes to be set incase we need to wait before destorying the current scene
            yield return null;
            yield return null;
            yield return null;
            yield return null;

            SceneLoaded?.Invoke(_previousSceneName, sceneName);

            float delay = Overlay.FadeToTime;

            yield return new WaitForSecondsRealtime(delay); // wait the fade time
        }

        /// <summary>
        /// Records the chosen screen in the start screen context before loading Menus in single
        /// mode; like LoadScene, it is dropped while a load is running.
        /// </summary>
        public void LoadMenuScene(ScreenId menu)
        {
            if(_coroutine != null)
            {
                if(_loadRoutine == null || !_loadRoutine.IsRunning )
                {
                    _loadRoutine = _coroutine.SYBEVANStartCoroutine(LoadMenuSceneAsync(menu));
                }
            }
        }

        private IEnumerator LoadMenuSceneAsync(ScreenId menu)
        {
            if( _startScreen != null )
            {
                _startScreen.Screen = menu;
            }
            yield return LoadSceneAsync(SceneNames.Menus, LoadSceneMode.Single);
        }

        public bool HasScene(string sceneName)
        {
            bool hasScene = false;

            int count = SceneManager.sceneCount;
            for(int i = 0; i < count; i++)
            {
                Scene loadedScene = SceneManager.GetSceneAt(i);
                if( loadedScene.name == sceneName )
                {
                    hasScene = true;
                    break;
                }
            }
            return hasScene;
        }

        /// <summary>
        /// Returns null when no loaded scene has that name; otherwise returns Unity's async unload
        /// operation.
        /// </summary>
        public AsyncOperation UnloadScene(string sceneName)
        {
            _logger.Log("Unloading scene: {0}", sceneName);

            AsyncOperation operation = null;

            int count = SceneManager.sceneCount;
            for (int i = 0; i < count; i++)
            {
                Scene loadedScene = SceneManager.GetSceneAt(i);
                if (loadedScene.name == sceneName)
                {
                    operation = SceneManager.UnloadSceneAsync(sceneName);
                }
            }

            return operation;
        }

        #endregion

        #region Callbacks
        /// <summary>
        /// Stops any running load first so that the guard in LoadScene and LoadMenuScene lets the
        /// new load start. A Boot target reloads the Boot scene in single mode, and any other
        /// target opens the home menu.
        /// </summary>
        private void OnApplicationReload(SceneLocation location)
        {
            if(_loadRoutine != null && _loadRoutine.IsRunning )
            {
                _loadRoutine.Stop();
            }

            if (location == SceneLocation.Boot)
            {
                LoadScene(SceneNames.Boot);
            }
            else
            {
                LoadMenuScene(ScreenId.Home);
            }
        }
        #endregion
    }
}
