/*
 * One path segment: an identifier, whether it indexes an array, and an integer Id.
 */
namespace Source.Core.Caches
{
    public struct PathToken
    {
        public string Identifier;
        public bool IsArray;
        public int Id;
    }
}
