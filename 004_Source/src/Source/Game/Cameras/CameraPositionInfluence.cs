/*
 * Shifts the ProCamera2D camera position toward a target offset as a post-mover. SetOffset stores
 * the offset. On each PostMove while enabled, ApplyInfluence clamps each axis to [-1, 1], scales
 * it by the maximum influences in Data and SmoothDamps the current influence toward that result
 * before passing it to ProCamera2D.ApplyInfluence. Start registers with the camera and its reset
 * event, and OnReset zeroes the offset, velocity and accumulated influence. ApplyInfluence reads
 * Data without a null check, so Data must be set before the first PostMove.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

namespace Source.Game.Cameras
{
    public sealed class CameraPositionInfluence : BasePC2D, IPostMover
    {
        public static string ExtensionName = "Generic Influence";

        private Vector2 _influence;
        private Vector2 _velocity;
        private Vector3 _targetOffset;

        private int _pmOrder = 3000;

        private CameraInfluenceData _data;

        public CameraInfluenceData Data
        {
            set => _data = value;
            get => _data;
        }

        private void Start()
        {
            ProCamera2D.Instance.AddPostMover(this);
            ProCamera2D.OnReset += OnReset;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            ProCamera2D.RemovePostMover(this);
        }

        public override void OnReset()
        {
            _influence = Vector2.zero;
            _velocity = Vector2.zero;
            _targetOffset = Vector3.zero;
        }

        public void PostMove(float deltaTime)
        {
            if (enabled)
            {
                ApplyInfluence(deltaTime);
            }
        }

        public int PMOrder
        {
            get => _pmOrder;
            set => _pmOrder = value;
        }

        public void SetOffset(Vector3 offset)
        {
            _targetOffset = offset;
        }

        private void ApplyInfluence(float deltaTime)
        {
            float x;
            float y;

            if (_targetOffset == Vector3.zero)
            {
                x = 0;
                y = 0;
            }
            else
            {
                // Example: offset (2.5, -0.4) clamps to (1, -0.4); with MaxHorizontalInfluence 3
                // and MaxVerticalInfluence 2 the target becomes (3, -0.8).
                x = Mathf.Clamp(_targetOffset.x, -1, 1);
                y = Mathf.Clamp(_targetOffset.y, -1, 1);
            }

            float horizontalInfluence = x * _data.MaxHorizontalInfluence;
            float verticalInfluence = y * _data.MaxVerticalInfluence;

            float smoothness;

            // A nonzero velocity means the influence is still moving, so the zoom-out smoothness
            // is used; at rest the zoom-in smoothness applies.
            if (_velocity.magnitude > 0)
            {
                smoothness = _data.InfluenceSmoothnessZoomOut;
            }
            else
            {
                smoothness = _data.InfluenceSmoothnessZoomIn;
            }

            _influence = Vector2.SmoothDamp(_influence, new Vector2(horizontalInfluence, verticalInfluence), ref _velocity, smoothness, float.PositiveInfinity, deltaTime);

            ProCamera2D.ApplyInfluence(_influence);
        }
    }
}
