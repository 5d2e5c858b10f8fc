namespace SYBEVAN.DependencyInjection.Factories
{
	/// <summary>
	/// Creates a base class for MonoBehaviours, that can be pooled.
	/// </summary>
	public abstract class MonoPoolable : SYBEVANBehaviour, IPoolable
	{
		protected bool _active;

		public virtual bool Active
		{
			get { return _active; }
			set { _active = value; }
		}

		/// <summary>
		/// Spawn uses this; it marks the object active and shows its GameObject.
		/// </summary>
		public virtual void Create()
		{
			_active = true;

			if (gameObject != null)
			{
				gameObject.SetActive(true);
			}
		}
		/// <summary>
		/// Despawn uses this; it hides the GameObject while the instance stays pooled.
		/// </summary>
		public virtual void Release()
		{
			_active = false;

			if (gameObject != null)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
