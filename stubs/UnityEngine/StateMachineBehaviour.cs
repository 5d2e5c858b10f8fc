// Stand-in for Unity's StateMachineBehaviour (the engine is not served by any registry): script on an animator state; no state machine runs here, so its callbacks are never raised.

namespace UnityEngine
{
	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}
	}
}
