using System;
using SYBEVAN.DependencyInjection;

namespace Source.Core.Boot
{
    /// <summary>
    /// Runs the boot steps once it is built: settings and static data, content, login, then the
    /// tutorial or the menus. Progress and failures show on the boot view.
    /// </summary>
    public interface IBootLoader : IInitialize, IDisposable
    {
    }
}
