/*
 * Gives a random Z rotation of whole degrees from 0 to 359 at start.
 */
using UnityEngine;

public class SetRandomRotation : MonoBehaviour
{
    private void Start()
    {
        transform.eulerAngles = new Vector3(0, 0, Random.Range(0, 360));
    }
}
