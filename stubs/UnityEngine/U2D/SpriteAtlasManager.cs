// Stand-in for Unity's SpriteAtlasManager (the engine is not served by any registry): raises atlasRequested for late-bound atlases when asked.
using System;

namespace UnityEngine.U2D
{
	public static class SpriteAtlasManager
	{
		public static event Action<string, Action<SpriteAtlas>> atlasRequested;

		/// <summary>
		/// What the engine does when a sprite of a late-bound atlas is first needed.
		/// </summary>
		public static void RequestAtlas(string tag, Action<SpriteAtlas> action)
		{
			atlasRequested?.Invoke(tag, action);
		}
	}
}
