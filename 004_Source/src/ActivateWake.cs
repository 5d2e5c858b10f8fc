/*
 * Switches the assigned wake's emission on once, when this component starts.
 */
using UnityEngine;

public class ActivateWake : MonoBehaviour
{
    public Wake _wake;

    void Start()
    {
        _wake.Emit(true);
    }
}
