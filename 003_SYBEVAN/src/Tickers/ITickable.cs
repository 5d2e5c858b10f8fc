/*
 * An IBaseTicker with Tick; the container adds created instances to Ticker.
 */
namespace SYBEVAN.Tickers {
  public interface ITickable : IBaseTicker {
    void Tick();
  }
}
