namespace Source.Core.Interfaces
{
    /// <summary>
    /// Contravariant in T, so a merger of a base type accepts derived instances.
    /// </summary>
    public interface IMergeable<in T> where T : class
    {
        //NOTE: If you return true, you may return out of the implementing method immediately and let yourself be consumed
        bool Merge(T other);
    }
}
