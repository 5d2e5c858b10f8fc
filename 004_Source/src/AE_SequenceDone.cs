/*
 * An animation event only sets sequenceOver; the next Update raises SequenceDone once and clears
 * the flag, so subscribers run from Update instead of from inside the animation event.
 */
using UnityEngine;
using UnityEngine.UI;

public class AE_SequenceDone : MonoBehaviour
{
    public delegate void SequenceDoneHandler();
    public event SequenceDoneHandler SequenceDone;
	public bool sequenceOver;

    void Update()
    {
        if (!sequenceOver)
            return;

        if (SequenceDone != null) 
            SequenceDone();

        sequenceOver = false;
    }

    public void SequenceOver(AnimationEvent args)
    {
        sequenceOver = true;
    }
}
