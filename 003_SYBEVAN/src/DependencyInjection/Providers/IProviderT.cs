namespace SYBEVAN.DependencyInjection.Providers {
  /// <summary>
  /// A provider of the contract T.
  /// </summary>
  public interface IProvider<T> : IProvider {
  }
}
