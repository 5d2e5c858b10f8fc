/*
 * Base for visual data assets that carry an integer ID callers can set.
 */
namespace Source.Game.Data
{
    public abstract class VisualInfo : Visual
    {
        [UnityEngine.SerializeField] protected int _id;
        public int ID { get => _id; set => _id = value; }
    }
}
