// Stand-in for TextMesh Pro's TextOverflowModes (not served by any registry): the overflow values.
namespace TMPro
{
	public enum TextOverflowModes
	{
		Overflow = 0,
		Ellipsis = 1,
		Masking = 2,
		Truncate = 3,
		ScrollRect = 4,
		Page = 5,
		Linked = 6
	}
}
