// Stand-in for Unity's Transform (the engine is not served by any registry): parent and children, local values and the world values worked out from them.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps local position, rotation and scale and derives world values by walking the parent
	/// chain on each read. Scale is handled per axis, so a rotated parent with uneven scale gives
	/// other world scale and reparenting results than Unity's lossyScale, which folds in rotation
	/// and skew.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();

		private Vector3 _localPosition = Vector3.zero;
		private Quaternion _localRotation = Quaternion.identity;
		private Vector3 _localScale = Vector3.one;

		internal Transform() { }

		public bool hasChanged { get; set; }

		// Hierarchy
		// ---------
		public Transform parent
		{
			get => _parent;
			set => SetParent(value, true);
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t._parent != null) t = t._parent;
				return t;
			}
		}

		public int childCount => _children.Count;

		/// <summary>Room reserved for the hierarchy below; only held here.</summary>
		public int hierarchyCapacity { get; set; }

		public Transform GetChild(int index) => _children[index];

		public void SetParent(Transform parent) => SetParent(parent, true);

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == _parent) return;
			for (Transform t = parent; t != null; t = t._parent)
			{
				if (t == this) return;
			}

			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;

			_parent?._children.Remove(this);
			_parent = parent;
			if (parent != null)
			{
				parent._children.Add(this);
			}

			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				// Each axis is divided separately. For example, a world scale of (4,1,1) under a
				// parent lossyScale of (2,1,1) gives a local scale of (2,1,1). On a zero parent
				// axis, the world value is kept as the local one.
				Vector3 parentScale = parent != null ? parent.lossyScale : Vector3.one;
				_localScale = new Vector3(
					parentScale.x != 0f ? worldScale.x / parentScale.x : worldScale.x,
					parentScale.y != 0f ? worldScale.y / parentScale.y : worldScale.y,
					parentScale.z != 0f ? worldScale.z / parentScale.z : worldScale.z);
			}
			hasChanged = true;
			FrameLoop.OnParentChanged(this);
		}

		/// <summary>Parents without keeping world values and without lifecycle effects (used while cloning).</summary>
		internal void SetParentSilently(Transform parent)
		{
			_parent?._children.Remove(this);
			_parent = parent;
			parent?._children.Add(this);
		}

		public void DetachChildren()
		{
			for (int i = _children.Count - 1; i >= 0; i--)
			{
				_children[i].SetParent(null, true);
			}
		}

		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; t != null; t = t._parent)
			{
				if (t == parent) return true;
			}
			return false;
		}

		/// <summary>Finds a child by name, or by a path of names such as "a/b".</summary>
		public Transform Find(string n)
		{
			Transform current = this;
			foreach (string part in n.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in current._children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null) return null;
				current = next;
			}
			return current;
		}

		/// <summary>
		/// A root transform always gives 0 here, and SetSiblingIndex leaves it in place, whereas
		/// Unity orders root objects within their scene.
		/// </summary>
		public int GetSiblingIndex() => _parent != null ? _parent._children.IndexOf(this) : 0;

		public void SetSiblingIndex(int index)
		{
			if (_parent == null) return;
			List<Transform> siblings = _parent._children;
			siblings.Remove(this);
			index = Mathf.Clamp(index, 0, siblings.Count);
			siblings.Insert(index, this);
		}

		public void SetAsFirstSibling() => SetSiblingIndex(0);

		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		public IEnumerator GetEnumerator() => new List<Transform>(_children).GetEnumerator();

		internal void CopyFrom(Transform other)
		{
			_parent = other._parent;
			if (_parent != null)
			{
				int index = _parent._children.IndexOf(other);
				_parent._children[index] = this;
			}
			_children.AddRange(other._children);
			foreach (Transform child in _children) child._parent = this;
			other._children.Clear();
			_localPosition = other._localPosition;
			_localRotation = other._localRotation;
			_localScale = other._localScale;
		}

		// Local values
		// ------------
		public Vector3 localPosition
		{
			get => _localPosition;
			set { _localPosition = value; hasChanged = true; }
		}

		public Quaternion localRotation
		{
			get => _localRotation;
			set { _localRotation = value; hasChanged = true; }
		}

		public Vector3 localScale
		{
			get => _localScale;
			set { _localScale = value; hasChanged = true; }
		}

		public Vector3 localEulerAngles
		{
			get => _localRotation.eulerAngles;
			set => localRotation = Quaternion.Euler(value);
		}

		// World values
		// ------------
		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(_localPosition, _localRotation, _localScale);
				return _parent != null ? _parent.localToWorldMatrix * local : local;
			}
		}

		public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

		public Vector3 position
		{
			get => _parent != null ? _parent.localToWorldMatrix.MultiplyPoint3x4(_localPosition) : _localPosition;
			set => localPosition = _parent != null ? _parent.worldToLocalMatrix.MultiplyPoint3x4(value) : value;
		}

		public Quaternion rotation
		{
			get => _parent != null ? _parent.rotation * _localRotation : _localRotation;
			set => localRotation = _parent != null ? Quaternion.Inverse(_parent.rotation) * value : value;
		}

		public Vector3 eulerAngles
		{
			get => rotation.eulerAngles;
			set => rotation = Quaternion.Euler(value);
		}

		public Vector3 lossyScale
		{
			get
			{
				Vector3 parentScale = _parent != null ? _parent.lossyScale : Vector3.one;
				return Vector3.Scale(parentScale, _localScale);
			}
		}

		public Vector3 right
		{
			get => rotation * Vector3.right;
			set => rotation = Quaternion.FromToRotation(Vector3.right, value);
		}

		public Vector3 up
		{
			get => rotation * Vector3.up;
			set => rotation = Quaternion.FromToRotation(Vector3.up, value);
		}

		public Vector3 forward
		{
			get => rotation * Vector3.forward;
			set => rotation = Quaternion.LookRotation(value);
		}

		public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}

		public Vector3 TransformPoint(Vector3 position) => localToWorldMatrix.MultiplyPoint3x4(position);

		public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

		public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);

		public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));

		public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

		public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

		public Vector3 TransformVector(Vector3 vector) => localToWorldMatrix.MultiplyVector(vector);

		public Vector3 InverseTransformVector(Vector3 vector) => worldToLocalMatrix.MultiplyVector(vector);

		public void Translate(Vector3 translation) => Translate(translation, Space.Self);

		public void Translate(Vector3 translation, Space relativeTo)
		{
			if (relativeTo == Space.World) position += translation;
			else position += TransformDirection(translation);
		}

		public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);

		public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);

		public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);

		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = _localRotation * q;
			else rotation = q * rotation;
		}

		public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);

		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);

		public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			if (relativeTo == Space.Self) localRotation = _localRotation * q;
			else rotation = q * rotation;
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Transform target) => LookAt(target.position, Vector3.up);

		public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);

		public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 direction = worldPosition - position;
			if (direction.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(direction, worldUp);
		}
	}
}
