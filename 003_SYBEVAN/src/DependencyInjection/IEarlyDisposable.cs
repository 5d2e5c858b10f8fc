namespace SYBEVAN.DependencyInjection {
  /// <summary>
  /// This is called on cached singles during container disposal, before any IDisposable.Dispose.
  /// </summary>
  public interface IEarlyDisposable {
    /// <summary>
    /// This is always an early dispose as this is called before the containers removes native C# disposables.
    /// </summary>
    void EarlyDispose();
  }
}
