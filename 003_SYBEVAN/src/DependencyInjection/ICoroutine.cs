using SYBEVAN.DependencyInjection.Containers;
using System;
using System.Collections;
using UnityEngine;

namespace SYBEVAN.DependencyInjection {
  /// <summary>
  /// This interface ensures that the class is designed for coroutines.
  /// </summary>
  public interface ICoroutine : IDisposable {
    /// <summary>
    /// This interface our standard coroutine when and where needed.
    /// </summary>
    /// <param name="coroutine">The routine to be played</param>
    Coroutine StartCoroutine(IEnumerator coroutine);

    /// <summary>
    /// This coroutine handle is managed internally and can have events attached
    /// without worrying about References from Unity and memory leakage.
    /// </summary>
    /// <param name="coroutine">The routine to be played</param>
    /// <returns>The SYBEVAN Coroutine class. This can be stored to execute events Synchronously at a later date.</returns>
    SYBEVANCoroutine SYBEVANStartCoroutine(IEnumerator coroutine);

    /// <summary>
    /// See: <see cref="SYBEVANStartCoroutine(IEnumerator)"/>
    /// Returns a coroutine when completed with the output value of the same as the generic passed in.
    /// </summary>
    /// <typeparam name="T">The same value that will be returned when the routine completes.</typeparam>
    /// <param name="coroutine">The routine to be played</param>
    /// <returns>The SYBEVAN Coroutine class with the return parameter T</returns>
    SYBEVANCoroutine<T> SYBEVANStartCoroutine<T>(IEnumerator coroutine);

    /// <summary>
    /// This Stops a standard Unity coroutine.
    /// </summary>
    /// <param name="routine">The Enumerator coroutine that was passed in.</param>
    void StopCoroutine(IEnumerator routine);

    /// <summary>
    /// This Stops a standard Unity coroutine
    /// </summary>
    /// <param name="routine">The Coroutine from Unity that was returned from StartCoroutine</param>
    void StopCoroutine(Coroutine routine);

    /// <summary>
    /// This stops all coroutines.
    /// </summary>
    void StopAllCoroutines();
  }
}
