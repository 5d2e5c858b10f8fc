using System;
using SYBEVAN.Tickers;

namespace Source.Game.UI.Overlay
{
    /// <summary>
    /// Keeps the edge indicators of the tracked entities up to date every tick.
    /// </summary>
    public interface IEdgeIndicatorController : ITickable, IDisposable
    {
    }
}
