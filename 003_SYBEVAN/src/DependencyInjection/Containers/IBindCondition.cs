namespace SYBEVAN.DependencyInjection.Containers {
  public interface IBindCondition {
    /// <summary>
    /// This method allows queuing of Container Instantiation methods.
    /// These methods are prioritized from lowest up first then calls the next incremental queue.
    /// </summary>
    /// <returns>The Current Bind Condition to allow setting to set or override the queue</returns>
    IBindCondition WithArguments(params object[] args);

    /// <summary>
    /// This method provides non-lazy instantiation and is called at Bind Condition Creation for class BindCondition.
    /// </summary>
    /// <returns>The Current Bind Condition to allow setting to set or override the queue</returns>
    IBindCondition NonLazy();

    /// <summary>
    /// TProvider must derive from TBase.
    /// </summary>
    IBindCondition BindBase<TBase, TProvider>() where TProvider : TBase;
  }
}
