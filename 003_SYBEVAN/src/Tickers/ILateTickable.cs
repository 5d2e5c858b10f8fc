/*
 * An IBaseTicker with LateTick, picked up by the container's Ticker registration.
 */
namespace SYBEVAN.Tickers {
  public interface ILateTickable : IBaseTicker {
    void LateTick();
  }
}
