namespace SYBEVAN.DependencyInjection.Containers {
  /// <summary>
  /// The bind condition of the contract T.
  /// </summary>
  public interface IBindCondition<T> : IBindCondition {
  }
}
