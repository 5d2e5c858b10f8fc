// Stand-in for Unity's Scene (the engine is not served by any registry): a handle on a loaded scene; scenes hold only the objects the code or the start creates in them.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal readonly SceneRecord _record;

		internal Scene(SceneRecord record)
		{
			_record = record;
		}

		public string name => _record?.name;

		public string path => _record != null ? "Assets/Scenes/" + _record.name + ".unity" : null;

		public int buildIndex => _record?.buildIndex ?? -1;

		public bool isLoaded => _record != null && _record.isLoaded;

		public int handle => _record?.handle ?? 0;

		public int rootCount => GetRootGameObjects().Length;

		public bool IsValid() => _record != null;

		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> roots = new List<GameObject>();
			if (_record == null) return roots.ToArray();
			foreach (GameObject go in FrameLoop.LiveGameObjects())
			{
				if (go._scene == _record && go.transform.parent == null) roots.Add(go);
			}
			return roots.ToArray();
		}

		public void GetRootGameObjects(List<GameObject> rootGameObjects)
		{
			rootGameObjects.Clear();
			rootGameObjects.AddRange(GetRootGameObjects());
		}

		public static bool operator ==(Scene lhs, Scene rhs) => lhs.handle == rhs.handle;

		public static bool operator !=(Scene lhs, Scene rhs) => lhs.handle != rhs.handle;

		public override bool Equals(object other) => other is Scene s && s.handle == handle;

		public override int GetHashCode() => handle;
	}
}
