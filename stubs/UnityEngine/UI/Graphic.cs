// Stand-in for Unity's Graphic (the engine is not served by any registry): holds its colour and material; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] private Color m_Color = Color.white;
		[SerializeField] private Material m_Material;
		[SerializeField] private bool m_RaycastTarget = true;

		private readonly VertexHelper _vertexHelper = new VertexHelper();

		public virtual Color color { get => m_Color; set => m_Color = value; }

		public virtual Material material { get => m_Material; set => m_Material = value; }

		public virtual Material materialForRendering => material;

		public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }

		public RectTransform rectTransform => transform as RectTransform;

		/// <summary>
		/// Rebuilds the graphic's mesh from OnPopulateMesh.
		/// </summary>
		public virtual void SetAllDirty()
		{
			_vertexHelper.Clear();
			OnPopulateMesh(_vertexHelper);
		}

		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
		}
	}
}
