/*
 * View for the round state bar that can be expanded or collapsed.
 */
namespace Source.Game.UI.RoundStateBar
{
    public interface IRoundStateBarView
    {
        void SetExpanded(bool expanded);
    }
}
