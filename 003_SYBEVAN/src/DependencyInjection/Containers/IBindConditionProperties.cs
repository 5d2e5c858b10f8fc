/*
 * Container.InjectConstructor calls GetArgument by parameter type when Get returns null.
 */
using System;

namespace SYBEVAN.DependencyInjection.Containers {
  public interface IBindConditionProperties {
    object GetArgument(Type type);
  }
}
