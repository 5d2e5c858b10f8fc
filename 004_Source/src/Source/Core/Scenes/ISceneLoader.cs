/*
 * Declares scene loading by name, a loading flag, and events reporting old and new scene names.
 */
using System;
using Source.Game.UI.Menus;
using UnityEngine.SceneManagement;

namespace Source.Core.Scenes
{
    /// <summary>
    /// Shares SceneChangedHandler's signature yet is a separate type; a variable of one can't be
    /// assigned to the other.
    /// </summary>
    public delegate void SceneLoadedHandler(string oldScene, string newScene);
    public delegate void SceneChangedHandler(string oldScene, string newScene);

    public interface ISceneLoader : IDisposable
    {
        event SceneLoadedHandler SceneLoaded;
        event SceneChangedHandler SceneChanged;

        bool IsLoading { get; }

        void LoadMenuScene(ScreenId menu);
        void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single);
        UnityEngine.AsyncOperation UnloadScene(string sceneName);
        bool HasScene(string sceneName);
    }
}
