/*
 * Supplies a GameObject to photograph, given a parent transform.
 */
using UnityEngine;

namespace Source.Game.UI.PhotoStudio
{
    public interface IPhotographable
    {
        GameObject GetSubject(Transform parent);
    }
}
