// Stand-in for Unity's native scene data (the engine is not served by any registry): one loaded (or loading) scene.
namespace UnityEngine.SceneManagement
{
	internal sealed class SceneRecord
	{
		private static int _nextHandle;

		public SceneRecord(string name)
		{
			this.name = name;
			handle = ++_nextHandle;
		}

		public string name { get; }

		/// <summary>Position in the scenes the start registered, or -1.</summary>
		public int buildIndex => SceneManager.BuildIndexOf(name);

		public int handle { get; }

		public bool isLoaded { get; set; }
	}
}
