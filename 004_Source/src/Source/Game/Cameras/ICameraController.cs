/*
 * Exposes the controller's Camera; CameraInfluenceData is [Serializable] with public fields, so
 * Unity can store and edit its four values.
 */
using System;
using UnityEngine;

namespace Source.Game.Cameras
{
    [Serializable]
    public struct CameraInfluenceData
    {
        public float MaxHorizontalInfluence;
        public float MaxVerticalInfluence;
        public float InfluenceSmoothnessZoomIn;
        public float InfluenceSmoothnessZoomOut;
    }
    public interface ICameraController
    {
        Camera Camera { get; }
    }
}
