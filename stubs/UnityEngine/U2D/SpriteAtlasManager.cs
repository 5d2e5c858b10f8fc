// Stand-in for Unity's SpriteAtlasManager (the engine is not served by any registry): late-bound atlases are asked for through atlasRequested, which nothing raises here since nothing renders.
using System;

namespace UnityEngine.U2D
{
	public static class SpriteAtlasManager
	{
		public static event Action<string, Action<SpriteAtlas>> atlasRequested;
	}
}
