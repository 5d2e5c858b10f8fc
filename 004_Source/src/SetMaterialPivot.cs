/*
 * Passes the screen position of a RectTransform's centre through the image's colour: blue and
 * alpha hold x and y as fractions of the screen size, while red and green stay 1. Start also gives
 * the material the main camera's aspect ratio, and Update recomputes only when the centre moves.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetMaterialPivot : MonoBehaviour
{
	public RectTransform rect;

	public Image image;

	public Material material;

	private Vector3 oldCenter;

	private Vector3[] corners;

	private void Start()
	{
		corners = new Vector3[4];
		if (material)
		{
			material.SetFloat("_Aspect", Camera.main.aspect);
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
			if (center != oldCenter)
			{
				ScreenSpaceCenter(center);
			}
		}
	}

	private void ScreenSpaceCenter(Vector3 currentCenter)
	{
		Vector2 screenPoint = Camera.main.WorldToScreenPoint(currentCenter);
		Vector2 screenFraction = new Vector2(screenPoint.x / Screen.width, screenPoint.y / Screen.height);
		image.color = new Color(1f, 1f, screenFraction.x, screenFraction.y);
		oldCenter = currentCenter;
	}

	private Vector3 GetCenter()
	{
		rect.GetWorldCorners(corners);
		// Corners 0 and 2 are opposite, so their midpoint is the centre.
		return (corners[0] + corners[2]) / 2f;
	}
}
