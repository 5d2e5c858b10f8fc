/*
 * Container binds its static Ticker as this; Dispose calls Remove per ticker.
 */
using System;

namespace SYBEVAN.Tickers {
  public interface ITicker : IDisposable {
    void Add(IBaseTicker tickable);

    void Remove(IBaseTicker tickable);
  }
}
