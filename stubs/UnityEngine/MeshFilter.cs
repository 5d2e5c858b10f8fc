// Stand-in for Unity's MeshFilter (the engine is not served by any registry): holds the object's mesh.

namespace UnityEngine
{
	public class MeshFilter : Component
	{
		private Mesh _mesh;

		public Mesh sharedMesh { get; set; }

		/// <summary>
		/// Like the engine, the first read makes this filter's own copy of the shared mesh.
		/// </summary>
		public Mesh mesh
		{
			get
			{
				if (_mesh == null)
				{
					_mesh = sharedMesh != null ? Instantiate(sharedMesh) : new Mesh();
					sharedMesh = _mesh;
				}
				return _mesh;
			}
			set
			{
				_mesh = value;
				sharedMesh = value;
			}
		}
	}
}
