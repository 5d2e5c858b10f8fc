/*
 * Names a MonoFactory of PlayerSeeker so it can be bound by its own type, forwarding the prefab
 * and initial size.
 */
using SYBEVAN.DependencyInjection.Factories;

namespace Source.Game.UI.Gameplay.BountyIndicator
{
	public sealed class BountyIndicatorFactory : MonoFactory<PlayerSeeker>
	{
		public BountyIndicatorFactory(PlayerSeeker prefab, int initialSize) : base(prefab, initialSize)
		{
		}
	}
}
