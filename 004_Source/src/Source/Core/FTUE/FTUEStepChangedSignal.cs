/*
 * A signal that carries an FTUE step and a completion flag. It is exposed through a static
 * Instance, so components such as FTUEActivatee can subscribe without injection. The first
 * Initialize claims Instance; any later one only logs an error and leaves Instance unchanged.
 */
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.FTUE
{
    public class FTUEStepChangedSignal : Signal<FTUEStep, bool>, IInitialize
    {
        public static FTUEStepChangedSignal Instance { get; private set; }

        public void Initialize()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Container.Logger?.LogError($"Duplicate Static Accessor Assignment in {nameof(FTUEStepChangedSignal)}");
            }
        }

        public override void Dispose()
        {
            // Instance is cleared before base disposal, so callers that use Instance?. skip the
            // signal instead of reaching a disposed one.
            Instance = null;
            base.Dispose();
        }
    }
}
