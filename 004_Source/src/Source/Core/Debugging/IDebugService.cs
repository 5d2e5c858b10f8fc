/*
 * Combines the initialize, tick, dispose and display contracts for the debug service and adds an
 * access check.
 */
using System;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Tickers;
using Source.Game.UI;

namespace Source.Core.Debugging
{
    public interface IDebugService :
        IInitialize,
        ITickable,
        IDisposable,
        IDisplayable
    {
        void ValidateAccess();
    }
}
