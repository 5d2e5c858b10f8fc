/*
 * Keeps one menu open at a time under a root transform, instantiated from a serialized prefab list
 * keyed by each prefab's runtime type. Awake builds that lookup, and Initialize hooks the reload
 * signal and scene-loader events, which Dispose unhooks again. Open closes any current menu before
 * instantiating the requested one and raises the closed and opened signals in that order. Open
 * refuses while a scene load is in progress, a window that starts at SceneLoaded and ends at
 * SceneChanged. Loading the gameplay scene or reloading to boot also closes the menu.
 */
using System;
using System.Collections.Generic;
using Source.Core.Connectivity;
using Source.Core.Scenes;
using UnityEngine;
using SYBEVAN;
using SYBEVAN.DependencyInjection;

namespace Source.Game.UI.OtherMenus
{
    public sealed class OtherMenuSystem : SYBEVANBehaviour, IInitialize, IDisposable
    {
        #region Serialized Fields

        [SerializeField]
        private Transform _rootTransform;

        [SerializeField]
        private OtherMenu[] _menus;

        #endregion

        #region Fields

        /// <summary>
        /// Keys are concrete runtime types and are matched exactly by typeof(T), so a prefab is not
        /// found through a base-class type.
        /// </summary>
        private Dictionary<Type, OtherMenu> _menuLookup;

        /// <summary>
        /// True from SceneLoaded until SceneChanged; Open returns null while it is set.
        /// </summary>
        private bool _isLoadingScene;

        #endregion

        #region Properties

        /// <summary>
        /// The live instance rather than the prefab; null when nothing is open.
        /// </summary>
        public OtherMenu OpenMenu { get; private set; }

        #endregion

        #region Dependency Injection

        [Inject]
        private OtherMenuOpenedSignal OtherMenuOpenedSignal { get; set; }

        [Inject]
        private OtherMenuClosedSignal OtherMenuClosedSignal { get; set; }

        [Inject]
        private ApplicationReloadSignal ApplicationReloadSignal { get; set; }

        [Inject]
        private ISceneLoader SceneLoader { get; set; }

        #endregion

        #region Unity Lifecycle

        protected override void Awake()
        {
            base.Awake();

            _menuLookup = new Dictionary<Type, OtherMenu>();

            // Dictionary.Add throws if two prefabs resolve to the same type, so each menu type may
            // appear only once in the list.
            for (int i = 0; i < _menus.Length; i++)
            {
                OtherMenu menu = _menus[i].GetComponent<OtherMenu>();

                if (menu != null)
                {
                    _menuLookup.Add(menu.GetType(), _menus[i]);
                }
            }
        }

        #endregion

        #region IInitialize

        public void Initialize()
        {
            // The null-conditional and null checks let this run when the signal or scene loader is
            // not bound.
            ApplicationReloadSignal?.Register(OnApplicationReloaded);

            if (SceneLoader != null)
            {
                SceneLoader.SceneLoaded += OnSceneLoaded;
                SceneLoader.SceneChanged += OnSceneChanged;
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            ApplicationReloadSignal?.UnRegister(OnApplicationReloaded);

            if (SceneLoader != null)
            {
                SceneLoader.SceneLoaded -= OnSceneLoaded;
                SceneLoader.SceneChanged -= OnSceneChanged;
            }
        }

        #endregion

        #region Other Menu

        public T Open<T>() where T : OtherMenu
        {
            if (_isLoadingScene)
            {
                return null;
            }

            T prefab = GetPrefab<T>();
            T instance = null;

            if (prefab != null)
            {
                // Closing first fires the closed signal for the old menu before the opened signal
                // for the new one.
                Close();

                instance = Instantiate(prefab, _rootTransform);
                // Index 0 places the menu before its siblings under the root, so later siblings
                // draw over it.
                instance.Transform.SetSiblingIndex(0);
                OpenMenu = instance;

                OtherMenuOpenedSignal?.Fire(typeof(T));
            }
            else
            {
                // On a missing prefab the current menu is left open and null is returned.
                LogError("Could not find menu: " + typeof(T));
            }

            return instance;
        }

        public void Close()
        {
            if (OpenMenu != null)
            {
                // The instance's type equals the key used to open it, so the closed and opened
                // signals carry the same type.
                OtherMenuClosedSignal?.Fire(OpenMenu.GetType());
                Destroy(OpenMenu.gameObject);
            }

            // Cleared unconditionally, so calling Close with nothing open is harmless.
            OpenMenu = null;
        }

        #endregion

        #region Helpers

        private T GetPrefab<T>() where T : OtherMenu
        {
            T menu = null;

            if (_menuLookup.ContainsKey(typeof(T)))
            {
                OtherMenu value = _menuLookup[typeof(T)];
                // The key is typeof(T), so this cast succeeds whenever an entry exists.
                menu = value as T;
            }

            return menu;
        }

        #endregion

        #region Event Handlers

        private void OnApplicationReloaded(SceneLocation sceneLocation)
        {
            // Only a reload to Boot closes the menu; other reload targets leave it open.
            if (sceneLocation == SceneLocation.Boot)
            {
                Close();
            }
        }

        private void OnSceneLoaded(string oldScene, string newScene)
        {
            // The flag is set for every scene load, not only gameplay, blocking Open until
            // SceneChanged.
            _isLoadingScene = true;

            if (newScene == SceneNames.Gameplay)
            {
                Close();
            }
        }

        private void OnSceneChanged(string oldScene, string newScene)
        {
            _isLoadingScene = false;
        }

        #endregion
    }
}
