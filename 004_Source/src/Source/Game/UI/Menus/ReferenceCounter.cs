/*
 * Counts outstanding references and reports through StateToggled only when the count crosses zero.
 */
namespace Source.Game.UI.Menus
{
    /// <summary>
    /// Class used to track multiple independent references to something.
    /// Activates/deactivate of HasReference when references are added or removed
    /// </summary>
    public sealed class ReferenceCounter
    {
        /// <summary>
        /// The argument is true when the count rises from 0 to 1 and false when it falls back to 0.
        /// </summary>
        public delegate void ReferenceStateToggledHandler(bool waiting);
        public event ReferenceStateToggledHandler StateToggled;

        private int _count;

        public bool HasReference => _count > 0;
        public int ReferenceCount => _count;

        public void Increment()
        {
            _count++;
            // Only the first reference fires, e.g. three increments raise one true event.
            if (_count == 1)
            {
                StateToggled?.Invoke(true);
            }
        }

        public void Decrement()
        {
            // A decrement at zero is ignored, so the count never goes negative and no extra false
            // event is raised.
            if (_count > 0)
            {
                _count--;

                if (_count == 0)
                {
                    StateToggled?.Invoke(false);
                }
            }
        }

        public void Reset()
        {
            // A reset from zero raises nothing; from any positive count it raises a single false
            // event.
            if (_count != 0)
            {
                _count = 0;

                StateToggled?.Invoke(false);
            }
        }
    }
}
