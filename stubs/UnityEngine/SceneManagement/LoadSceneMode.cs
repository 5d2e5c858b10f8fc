// Stand-in for Unity's LoadSceneMode (the engine is not served by any registry).
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}
}
