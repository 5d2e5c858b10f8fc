// Stand-in for Unity's RaycastResult (the engine is not served by any registry): holds one hit's values.
namespace UnityEngine.EventSystems
{
	public struct RaycastResult
	{
		private GameObject _gameObject;

		public GameObject gameObject { get => _gameObject; set => _gameObject = value; }
		public BaseRaycaster module;
		public float distance;
		public float index;
		public int depth;

		public bool isValid => module != null && gameObject != null;

		public void Clear()
		{
			_gameObject = null;
			module = null;
			distance = 0f;
			index = 0f;
			depth = 0;
		}

		public override string ToString()
		{
			return gameObject == null ? string.Empty : "Name: " + gameObject;
		}
	}
}
