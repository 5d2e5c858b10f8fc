namespace SYBEVAN.Tickers {
  /// <summary>
  /// Base of every tickable kind, so the ticker can add and remove any of them.
  /// </summary>
  public interface IBaseTicker {
  }
}
