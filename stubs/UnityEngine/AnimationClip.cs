// Stand-in for Unity's AnimationClip (the engine is not served by any registry): holds its length and timeline events.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		private readonly List<AnimationEvent> _events = new List<AnimationEvent>();

		public float length { get; set; }

		public AnimationEvent[] events => _events.ToArray();

		public void AddEvent(AnimationEvent evt) => _events.Add(evt);
	}
}
