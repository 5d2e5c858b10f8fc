/*
 * Generic lerp contract in which all three arguments, including t, pass by ref.
 */
namespace Source.Game.Util
{
    public interface IInterpolator<T>
    {
        T Lerp(ref T a, ref T b, ref float t);
    }
}
