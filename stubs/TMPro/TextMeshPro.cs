// Stand-in for TextMesh Pro's TextMeshPro (not served by any registry): world-space text that holds its values.
namespace TMPro
{
	public class TextMeshPro : TMP_Text
	{
	}
}
