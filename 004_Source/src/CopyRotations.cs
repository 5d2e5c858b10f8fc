/*
 * Each frame, sets this object's world rotation to the source's rotation.
 */
using UnityEngine;

public class CopyRotations : MonoBehaviour
{
    public Transform source;

    void Update()
    {
        transform.rotation = source.rotation;
    }
}
