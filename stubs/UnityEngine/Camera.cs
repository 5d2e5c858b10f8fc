// Stand-in for Unity's Camera (the engine is not served by any registry): holds its projection values and converts points between world, viewport and screen space; renders nothing.

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				foreach (Camera camera in FindObjectsOfType<Camera>())
				{
					if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
					{
						return camera;
					}
				}
				return null;
			}
		}

		public float fieldOfView { get; set; } = 60f;

		public float nearClipPlane { get; set; } = 0.3f;

		public float farClipPlane { get; set; } = 1000f;

		public bool orthographic { get; set; }

		public float orthographicSize { get; set; } = 5f;

		public Color backgroundColor { get; set; } = Color.black;

		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

		public int cullingMask { get; set; } = -1;

		public RenderTexture targetTexture { get; set; }

		private int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;

		private int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

		public float aspect
		{
			get => _aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
			set => _aspect = value;
		}

		private float? _aspect;

		public void Render()
		{
		}

		/// <summary>
		/// x and y from 0 to 1 across the view, z the distance in front of the camera.
		/// </summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfExtents(local.z);
			return new Vector3(local.x / half.x * 0.5f + 0.5f, local.y / half.y * 0.5f + 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 half = HalfExtents(position.z);
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * half.x, (position.y - 0.5f) * 2f * half.y, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 viewport = WorldToViewportPoint(position);
			return new Vector3(viewport.x * pixelWidth, viewport.y * pixelHeight, viewport.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

		public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 far = ScreenToWorldPoint(new Vector3(position.x, position.y, farClipPlane));
			return new Ray(near, far - near);
		}

		/// <summary>
		/// Half the width and height of the view at the given distance.
		/// </summary>
		private Vector2 HalfExtents(float distance)
		{
			float halfHeight = orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(halfHeight * aspect, halfHeight);
		}
	}
}
