/*
 * Lists the haptic feedback kinds a caller can request: selection, three outcome kinds and three
 * impact strengths.
 */
namespace MoreMountains.NiceVibrations
{
	public enum HapticTypes
	{
		Selection,
		Success,
		Warning,
		Failure,
		LightImpact,
		MediumImpact,
		HeavyImpact
	}
}
