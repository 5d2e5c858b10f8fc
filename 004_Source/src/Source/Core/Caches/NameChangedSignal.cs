using SYBEVAN.DependencyInjection.Signals;
using Source.Core.WebServices.Data;

namespace Source.Core.Caches
{
    /// <summary>
    /// Signal for when the username has changed.
    /// </summary>
    public sealed class NameChangedSignal : Signal<string> { }
}
