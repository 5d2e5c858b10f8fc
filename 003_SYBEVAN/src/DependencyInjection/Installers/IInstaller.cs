using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.Logging;
using SYBEVAN.Tickers;

namespace SYBEVAN.DependencyInjection.Installers {
  /// <summary>
  /// The Installer type that is used to configure binds.
  /// </summary>
  public interface IInstaller {
    /// <summary>
    /// This method is called to initialize a dependency container.
    /// One will be generated if none exist.
    /// </summary>
    /// <param name="container">Contains a container of binds</param>
    void InstallBindings(IContainer container);
  }
}
