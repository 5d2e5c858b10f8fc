namespace SYBEVAN.DependencyInjection {
  /// <summary>
  /// This interface signals the class implements late initialization.
  /// </summary>
  public interface ILateInitialize {
    /// <summary>
    /// This is the late initialization method that can be called.
    /// </summary>
    void LateInitialize();
  }
}
