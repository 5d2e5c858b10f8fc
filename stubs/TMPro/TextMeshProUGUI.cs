// Stand-in for TextMesh Pro's TextMeshProUGUI (not served by any registry): UI text that holds its values.
namespace TMPro
{
	public class TextMeshProUGUI : TMP_Text
	{
	}
}
