// Stand-in for Unity's MaskableGraphic (the engine is not served by any registry): a graphic that masks may clip; holds its values.
namespace UnityEngine.UI
{
	public abstract class MaskableGraphic : Graphic
	{
		public virtual void Cull(Rect clipRect, bool validRect)
		{
		}
	}
}
