/*
 * Per-contract bind condition; AddNonLazyObject queues its Provider for CreateNoNLazyObjects.
 */
using SYBEVAN.DependencyInjection.Providers;

namespace SYBEVAN.DependencyInjection.Containers {
  public interface IInternalBindCondition : IBindCondition, IBindConditionProperties {
    IProvider Provider { get; }
  }
}
