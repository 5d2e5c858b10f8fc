using UnityEngine;

public class ParticleAttractorTest : MonoBehaviour
{
    public ParticleAttractor _attractor;

   // Use this for initialization
   void Start ()
   {
   }
   
   // Update is called once per frame
   void Update ()
   {
       if (Input.GetKeyDown(KeyCode.Space))
       {
           // Each Space press bursts 20 particles and needs the attractor reference to be
           // assigned.
           _attractor.Explode(20);
       }
   }
}
