// Stand-in for Unity's Behaviour (the engine is not served by any registry): a component that can be enabled and disabled.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool _enabled = true;

		public bool enabled
		{
			get => _enabled;
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				FrameLoop.OnEnabledChanged(this);
			}
		}

		public bool isActiveAndEnabled => !_destroyed && _enabled && _gameObject != null && _gameObject.activeInHierarchy;
	}
}
