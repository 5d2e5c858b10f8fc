/*
 * An IBaseTicker with FixedTick; containers pass such instances to Ticker.Add.
 */
namespace SYBEVAN.Tickers {
  public interface IFixedTickable : IBaseTicker {
    void FixedTick();
  }
}
