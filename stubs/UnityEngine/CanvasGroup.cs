// Stand-in for Unity's CanvasGroup (the engine is not served by any registry): holds its alpha and input flags.
namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		[SerializeField] private float m_Alpha = 1f;
		[SerializeField] private bool m_Interactable = true;
		[SerializeField] private bool m_BlocksRaycasts = true;

		public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }

		public bool interactable { get => m_Interactable; set => m_Interactable = value; }

		public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
	}
}
