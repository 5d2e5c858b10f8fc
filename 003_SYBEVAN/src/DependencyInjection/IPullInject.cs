using SYBEVAN.DependencyInjection.Containers;

namespace SYBEVAN.DependencyInjection {
  /// <summary>
  /// Injection method that opens up a containers method that is been used.
  /// This is used for assemblies may not have access to the main container which is the static container.
  /// This method also ensures that SetValue() is never called as this method pushes the Container down
  /// when declared by the sub-containers during instantiation.
  /// </summary>
  public interface IPullInject {
    /// <summary>
    /// When implemented this method is the Dependency Injection style for properties.
    /// This is used when you want more control over a decorated property other than generic calls.
    /// You only call this yourself when you have a containerized structure. If you are using the main
    /// container, the container calls this itself. 
    /// </summary>
    /// <param name="container">The container being used. The container is supported with the necessary conditions.</param>
    void PullInject(IContainer container);
  }
}
