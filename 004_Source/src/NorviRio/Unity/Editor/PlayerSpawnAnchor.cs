/*
 * Marks a player spawn point for a team. It copies Team into a core PlayerSpawnAnchor and tints a
 * one-unit sphere by team in the editor.
 */
using UnityEngine;
using NorviRio.Core;

namespace NorviRio.Unity.Editor
{
	public class PlayerSpawnAnchor : SceneAnchorBase<NorviRio.Core.PlayerSpawnAnchor>
	{
		/// <summary>
		/// Defaults to All, which is drawn magenta.
		/// </summary>
		public GameTeam Team = GameTeam.All;

		public override NorviRio.Core.PlayerSpawnAnchor CreateSceneAnchor()
		{
			NorviRio.Core.PlayerSpawnAnchor playerSpawnAnchor = base.CreateSceneAnchor();
			playerSpawnAnchor.Team = Team;
			return playerSpawnAnchor;
		}
		public void OnDrawGizmos()
		{
			Color color = Color.white;
			// A team value outside these four cases stays white.
			switch (Team)
			{
				case GameTeam.None:
					color = Color.grey;
					break;
				case GameTeam.All:
					color = Color.magenta;
					break;
				case GameTeam.Team1:
					color = Color.red;
					break;
				case GameTeam.Team2:
					color = Color.blue;
					break;
			}
			// The fill is almost transparent at 0.1 alpha and the outline uses 0.5, both with
			// radius 1.
			color.a = 0.1f;
			Gizmos.color = color;
			Gizmos.DrawSphere(transform.position, 1f);
			color.a = 0.5f;
			Gizmos.color = color;
			Gizmos.DrawWireSphere(transform.position, 1f);
		}
	}
}
