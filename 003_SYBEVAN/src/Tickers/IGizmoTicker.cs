/*
 * An IBaseTicker with OnDrawGizmos; injected instances are added to Ticker.
 */
namespace SYBEVAN.Tickers {
  public interface IGizmoTicker : IBaseTicker {
    void OnDrawGizmos();
  }
}
