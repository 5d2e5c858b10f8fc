// Stand-in for Unity's Renderer (the engine is not served by any registry): holds its materials, sorting and per-renderer property block; draws nothing.

namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material _sharedMaterial;
		private Material[] _sharedMaterials = new Material[0];
		private bool _materialInstanced;
		private MaterialPropertyBlock _propertyBlock;

		public bool enabled { get; set; } = true;

		public int sortingLayerID { get; set; }

		public string sortingLayerName { get; set; } = "Default";

		public int sortingOrder { get; set; }

		public Bounds bounds
		{
			get => new Bounds(transform != null ? transform.position : Vector3.zero, _size);
			set => _size = value.size;
		}

		private Vector3 _size;

		/// <summary>
		/// Like the engine, the first read makes this renderer's own copy of the shared material.
		/// </summary>
		public Material material
		{
			get
			{
				if (!_materialInstanced && _sharedMaterial != null)
				{
					_sharedMaterial = new Material(_sharedMaterial);
					_materialInstanced = true;
					SetFirst(_sharedMaterial);
				}
				return _sharedMaterial;
			}
			set
			{
				_sharedMaterial = value;
				_materialInstanced = true;
				SetFirst(value);
			}
		}

		public Material sharedMaterial
		{
			get => _sharedMaterial;
			set
			{
				_sharedMaterial = value;
				_materialInstanced = false;
				SetFirst(value);
			}
		}

		public Material[] materials
		{
			get => (Material[])_sharedMaterials.Clone();
			set
			{
				_sharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
				_sharedMaterial = _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null;
			}
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			_propertyBlock = properties != null ? properties.Copy() : null;
		}

		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.CopyFrom(_propertyBlock);
		}

		private void SetFirst(Material value)
		{
			if (_sharedMaterials.Length == 0)
			{
				_sharedMaterials = new Material[1];
			}
			_sharedMaterials[0] = value;
		}
	}
}
