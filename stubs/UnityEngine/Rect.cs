// Stand-in for Unity's Rect (the engine is not served by any registry): real rectangle maths.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Rect : IEquatable<Rect>
	{
		private float _x;
		private float _y;
		private float _width;
		private float _height;

		public Rect(float x, float y, float width, float height) { _x = x; _y = y; _width = width; _height = height; }
		public Rect(Vector2 position, Vector2 size) { _x = position.x; _y = position.y; _width = size.x; _height = size.y; }
		public Rect(Rect source) { _x = source._x; _y = source._y; _width = source._width; _height = source._height; }

		public static Rect zero => new Rect(0f, 0f, 0f, 0f);

		public float x { get => _x; set => _x = value; }
		public float y { get => _y; set => _y = value; }
		public float width { get => _width; set => _width = value; }
		public float height { get => _height; set => _height = value; }

		public Vector2 position { get => new Vector2(_x, _y); set { _x = value.x; _y = value.y; } }
		public Vector2 size { get => new Vector2(_width, _height); set { _width = value.x; _height = value.y; } }
		public Vector2 center { get => new Vector2(_x + _width / 2f, _y + _height / 2f); set { _x = value.x - _width / 2f; _y = value.y - _height / 2f; } }
		public Vector2 min { get => new Vector2(xMin, yMin); set { xMin = value.x; yMin = value.y; } }
		public Vector2 max { get => new Vector2(xMax, yMax); set { xMax = value.x; yMax = value.y; } }

		/// <summary>
		/// The xMin, xMax, yMin and yMax getters, and min and max through them, give the smaller
		/// and the larger edge here, so a rect with negative width or height reads as if flipped;
		/// Unity returns x and x + width as they are.
		/// </summary>
		public float xMin { get => Mathf.Min(_x, _x + _width); set { float oldxmax = xMax; _x = value; _width = oldxmax - _x; } }
		public float yMin { get => Mathf.Min(_y, _y + _height); set { float oldymax = yMax; _y = value; _height = oldymax - _y; } }
		public float xMax { get => Mathf.Max(_x, _x + _width); set => _width = value - _x; }
		public float yMax { get => Mathf.Max(_y, _y + _height); set => _height = value - _y; }

		public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new Rect(xmin, ymin, xmax - xmin, ymax - ymin);

		public void Set(float x, float y, float width, float height) { _x = x; _y = y; _width = width; _height = height; }

		/// <summary>
		/// Through those sorted edges a rect with negative width or height still contains points
		/// here, where in Unity it contains none.
		/// </summary>
		public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		public bool Contains(Vector3 point) => Contains((Vector2)point);
		public bool Contains(Vector3 point, bool allowInverse) => (allowInverse || (_width >= 0f && _height >= 0f)) && Contains(point);

		public bool Overlaps(Rect other) => other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;

		public static bool operator ==(Rect lhs, Rect rhs) => lhs._x == rhs._x && lhs._y == rhs._y && lhs._width == rhs._width && lhs._height == rhs._height;
		public static bool operator !=(Rect lhs, Rect rhs) => !(lhs == rhs);

		public bool Equals(Rect other) => this == other;
		public override bool Equals(object other) => other is Rect r && Equals(r);
		public override int GetHashCode() => _x.GetHashCode() ^ (_width.GetHashCode() << 2) ^ (_y.GetHashCode() >> 2) ^ (_height.GetHashCode() >> 1);
		public override string ToString() => string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", _x, _y, _width, _height);
	}
}
