/*
 * Base for scene markers: exporters call CreateAnchor on any marker, and the generic class builds
 * the typed core anchor, which subclasses extend by overriding CreateSceneAnchor.
 */
using NorviRio.Core;
using UnityEngine;

namespace NorviRio.Unity.Editor
{
	public abstract class SceneAnchorBase : MonoBehaviour
	{
		public string Tag = string.Empty;

		public abstract SceneAnchor CreateAnchor();
	}
	
	public abstract class SceneAnchorBase<T> : SceneAnchorBase where T : SceneAnchor, new()
	{
		public virtual T CreateSceneAnchor()
		{
			// Z is dropped, and only world X and Y go into the 2D position.
			return new T
			{
				Position = new Vector2D(transform.position.x, transform.position.y),
				Name = gameObject.name,
				Tag = Tag
			};
		}
		public override NorviRio.Core.SceneAnchor CreateAnchor()
		{
			return CreateSceneAnchor();
		}
	}
}
