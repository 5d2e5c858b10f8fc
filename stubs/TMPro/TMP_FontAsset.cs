// Stand-in for TextMesh Pro's TMP_FontAsset (not served by any registry): a font asset reference.
using UnityEngine;

namespace TMPro
{
	public class TMP_FontAsset : ScriptableObject
	{
	}
}
