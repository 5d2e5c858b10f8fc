using SYBEVAN.DependencyInjection.Signals;
using Source.Core.WebServices.Data;

namespace Source.Core.Caches
{
    /// <summary>
    /// Signal for when currency amounts have been updated.
    /// </summary>
    public class CurrencyUpdatedSignal : Signal { }
}
