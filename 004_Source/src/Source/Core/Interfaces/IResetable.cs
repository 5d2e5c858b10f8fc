/*
 * Contract for any object that can be returned to its reset state with one call.
 */
namespace Source.Core.Interfaces
{
    public interface IResetable
    {
        void Reset();
    }
}
