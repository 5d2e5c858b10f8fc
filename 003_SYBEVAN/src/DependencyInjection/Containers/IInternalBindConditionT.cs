namespace SYBEVAN.DependencyInjection.Containers {
  /// <summary>
  /// The container's view of the bind condition of the contract T.
  /// </summary>
  public interface IInternalBindCondition<T> : IInternalBindCondition, IBindCondition<T> {
  }
}
