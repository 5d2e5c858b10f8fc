/*
 * Turns its own GameObject off whenever something calls Disable.
 */
using UnityEngine;

public class AE_DisableSelf : MonoBehaviour
{
    public void Disable()
    {
        gameObject.SetActive(false);
    }
}
