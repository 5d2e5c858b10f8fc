namespace SYBEVAN.DependencyInjection {
  /// <summary>
  /// Signals that this class implements the late method.
  /// Timing depends on DelayedInject calls.
  /// </summary>
  public interface IDelayedInitialize {
    /// <summary>
    /// This runs only after DelayInject has set at least one property.
    /// </summary>
    void DelayedInitialize();
  }
}
