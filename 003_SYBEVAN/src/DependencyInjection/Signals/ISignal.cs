using System;

namespace SYBEVAN.DependencyInjection.Signals {
  /// <summary>
  /// This basic signal interface for use with event driven programming
  /// </summary>
  public interface ISignal {
    /// <summary>
    /// Event System that allows more with-in class access.
    /// </summary>
    event Action Event;

    /// <summary>
    /// Fires a callback to the bound event
    /// </summary>
    void Fire();
  }

  /// <summary>
  /// Signal interface that fires an action with a parameter
  /// </summary>
  /// <typeparam name="TParam">The parameter to fire with the callback</typeparam>
  public interface ISignal<TParam> {
    /// <summary>
    /// Event System that allows more with-in class access.
    /// </summary>
    event Action<TParam> Event;

    /// <summary>
    /// Fires a callback to the bound event
    /// </summary>
    /// <param name="param">Fires an event with a parameter</param>
    void Fire(TParam param);
  }

  /// <summary>
  /// Signal interface that fires an action with a parameter
  /// </summary>
  /// <typeparam name="TParam1">The first parameter to fire with the callback</typeparam>
  /// <typeparam name="TParam2">The second parameter to fire with the callback</typeparam>
  public interface ISignal<TParam1, TParam2> {
    /// <summary>
    /// Event System that allows more with-in class access.
    /// </summary>
    event Action<TParam1, TParam2> Event;

    /// <summary>
    /// Fires a callback to the bound event
    /// </summary>
    /// <param name="param1">TParam1. Fires an event with a parameter.</param>
    /// <param name="param2">TParam2. Fires an event with a parameter.</param>
    void Fire(TParam1 param1, TParam2 param2);
  }

  /// <summary>
  /// Signal interface that fires an action with a parameter
  /// </summary>
  /// <typeparam name="TParam1">The first parameter to fire with the callback</typeparam>
  /// <typeparam name="TParam2">The second parameter to fire with the callback</typeparam>
  /// <typeparam name="TParam3">The third parameter to fire with the callback</typeparam>
  public interface ISignal<TParam1, TParam2, TParam3> {
    /// <summary>
    /// Event System that allows more with-in class access.
    /// </summary>
    event Action<TParam1, TParam2, TParam3> Event;

    /// <summary>
    /// Fires a callback to the bound event
    /// </summary>
    /// <param name="param1">TParam1. Fires an event with a parameter.</param>
    /// <param name="param2">TParam2. Fires an event with a parameter.</param>
    /// <param name="param3">TParam3. Fires an event with a parameter.</param>
    void Fire(TParam1 param1, TParam2 param2, TParam3 param3);
  }

  /// <summary>
  /// Signal interface that fires an action with a parameter
  /// </summary>
  /// <typeparam name="TParam1">The first parameter to fire with the callback</typeparam>
  /// <typeparam name="TParam2">The second parameter to fire with the callback</typeparam>
  /// <typeparam name="TParam3">The third parameter to fire with the callback</typeparam>
  /// <typeparam name="TParam4">The fourth parameter to fire with the callback</typeparam>
  public interface ISignal<TParam1, TParam2, TParam3, TParam4> {
    /// <summary>
    /// Event System that allows more with-in class access.
    /// </summary>
    event Action<TParam1, TParam2, TParam3, TParam4> Event;

    /// <summary>
    /// Fires a callback to the bound event
    /// </summary>
    /// <param name="param1">TParam1. Fires an event with a parameter.</param>
    /// <param name="param2">TParam2. Fires an event with a parameter.</param>
    /// <param name="param3">TParam3. Fires an event with a parameter.</param>
    /// <param name="param4">TParam4. Fires an event with a parameter.</param>
    void Fire(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4);
  }
}
