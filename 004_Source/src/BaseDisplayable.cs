/*
 * Keeps a visibility flag and raises VisibilityChanged only when Display actually changes its
 * value; both members are virtual so subclasses can extend them.
 */
using Source.Game.UI;

public class BaseDisplayable : SYBEVAN.SYBEVANBehaviour, IDisplayable
{
	protected bool _visible;

	public event VisibilityChangedEvent VisibilityChanged;

	public virtual bool Visible
	{
		get => _visible;
	}

	public virtual void Display(bool show = true)
	{
		bool old = _visible;
		_visible = show;

		if(show != old)
		{
			VisibilityChanged?.Invoke();
		}
	}
}
