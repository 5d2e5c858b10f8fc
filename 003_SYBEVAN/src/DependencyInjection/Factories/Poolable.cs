namespace SYBEVAN.DependencyInjection.Factories
{
	/// <summary>
	/// Creates a base class for normal System.Object that can be pooled.
	/// </summary>
	public abstract class Poolable : IPoolable
	{
		/// <summary>
		/// Only a subclass or Create and Release can change this.
		/// </summary>
		protected bool _active;
		public bool Active
		{
			get { return _active; }
		}

		public virtual void Create()
		{
			_active = true;
		}
		public virtual void Release()
		{
			_active = false;
		}
	}
}
