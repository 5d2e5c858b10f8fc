using System;
using UnityEngine;

namespace Source.Game.Graphics
{
    /// <summary>
    /// Per-instance values of a batched pawn: its tint and the weights of its body parts.
    /// </summary>
    [Serializable]
    public class BatchInstanceInfo
    {
        public Color _color = Color.white;
        public float[] _bodyParts;
    }
}
