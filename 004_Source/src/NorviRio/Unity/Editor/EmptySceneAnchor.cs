/*
 * Exports a plain SceneAnchor carrying only position, object name and the inspector Tag, with no
 * gizmo.
 */
using NorviRio.Core;

namespace NorviRio.Unity.Editor
{
	public class EmptySceneAnchor : SceneAnchorBase<SceneAnchor>
	{
	}
}
