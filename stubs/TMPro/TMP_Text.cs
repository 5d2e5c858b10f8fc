// Stand-in for TextMesh Pro's TMP_Text (not served by any registry): holds its text and style values; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] protected string m_text = string.Empty;
		[SerializeField] protected float m_fontSize = 36f;
		[SerializeField] protected Material m_sharedMaterial;

		public virtual string text
		{
			get => m_text;
			set => m_text = value ?? string.Empty;
		}

		public float fontSize { get => m_fontSize; set => m_fontSize = value; }

		public virtual Material fontSharedMaterial { get => m_sharedMaterial ?? material; set => m_sharedMaterial = value; }

		public float alpha
		{
			get => color.a;
			set
			{
				Color c = color;
				c.a = value;
				color = c;
			}
		}

		/// <summary>
		/// The text's extent in local space, measured from its preferred size around the centre.
		/// </summary>
		public Bounds textBounds => new Bounds(Vector3.zero, GetPreferredValues(m_text));

		public void SetText(string sourceText)
		{
			text = sourceText;
		}

		/// <summary>
		/// Size the text would take in one line: half the font size a character wide, the font size high.
		/// </summary>
		public Vector2 GetPreferredValues(string sourceText)
		{
			int length = sourceText == null ? 0 : sourceText.Length;
			return new Vector2(length * m_fontSize * 0.5f, length == 0 ? 0f : m_fontSize);
		}

		public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
		{
		}
	}
}
