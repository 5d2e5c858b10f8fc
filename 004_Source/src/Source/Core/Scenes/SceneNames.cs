/*
 * Scene names that SceneLoader passes to SceneManager; each must match a scene name in the build
 * for loading by name to work.
 */
namespace Source.Core.Scenes
{
    public static class SceneNames
    {
        public static readonly string Menus = "Menus";
        public static readonly string Boot = "Boot";
        public static readonly string Gameplay = "Gameplay";
        public static readonly string Transition = "Transition";
        public static readonly string Tutorial = "Tutorial";
    }
}
