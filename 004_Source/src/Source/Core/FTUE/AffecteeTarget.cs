/*
 * An empty MonoBehaviour with no members, so attaching it to a GameObject adds no behavior.
 */
using UnityEngine;

namespace Source.Core.FTUE
{
    public class AffecteeTarget : MonoBehaviour
    {
    }
}
