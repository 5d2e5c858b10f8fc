/*
 * Pool factory for DamageNumber built from a prefab, pre-sized to 10 instances unless told
 * otherwise.
 */
using SYBEVAN.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Game.UI.Gameplay.DamageNumbers
{
	public sealed class DamageNumberFactory : MonoFactory<DamageNumber>
	{
		public DamageNumberFactory(DamageNumber prefab, int initialSize = 10) : base(prefab, initialSize)
		{
		}
	}
}
