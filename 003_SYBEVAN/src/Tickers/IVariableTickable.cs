namespace SYBEVAN.Tickers {
  public interface IVariableTickable : IBaseTicker {
    /// <summary>
    /// Conditional rate don't call while not meeting conditions.
    /// </summary>
    bool ConditionalRate { get; }
    /// <summary>
    /// This is not called while ConditionalRate is unmet.
    /// </summary>
    void VariableTick();
  }
}
