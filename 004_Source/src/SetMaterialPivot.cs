using UnityEngine;
using UnityEngine.UI;

public class SetMaterialPivot : MonoBehaviour
{
	public RectTransform rect;

	public Image image;

	public Material material;

	private Vector3 oldCenter;

	private Vector3[] corn;

	private void Start()
	{
		corn = new Vector3[4];
		if ((bool)material)
		{
			float aspect = Camera.main.aspect;
			material.SetFloat("_Aspect", aspect);
		}
		if (!(image == null))
		{
			Vector3 center = GetCenter();
			ScreenSpaceCenter(center);
		}
	}

	private void Update()
	{
		if (!(image == null))
		{
			Vector3 center = GetCenter();
			// The colour is rewritten only when the centre moves.
			if (center != oldCenter)
			{
				ScreenSpaceCenter(center);
			}
		}
	}

	private void ScreenSpaceCenter(Vector3 currentCenter)
	{
		Vector2 vector = Camera.main.WorldToScreenPoint(currentCenter);
		Vector2 vector2 = new Vector2(vector.x / (float)Screen.width, vector.y / (float)Screen.height);
		// Passes the screen-space centre to the shader through the colour. Blue and alpha hold x
		// and y as screen fractions; for example, (960,270) on 1920x1080 gives 0.5 and 0.25.
		image.color = new Color(1f, 1f, vector2.x, vector2.y);
		oldCenter = currentCenter;
	}

	private Vector3 GetCenter()
	{
		rect.GetWorldCorners(corn);
		// Corners 0 and 2 are bottom-left and top-right, so their midpoint is the centre.
		Vector3 result = (corn[0] + corn[2]) / 2f;
		return result;
	}
}
