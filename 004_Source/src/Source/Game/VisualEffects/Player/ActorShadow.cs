/*
 * Places a shadow sprite under the parent object by casting a ray straight down in the game arena,
 * up to 6 units. The hit's normal and distance set the sprite's rotation, position, scale and
 * alpha. Display turns the renderer on or off and forces an immediate refresh when visibility
 * changes; after that, Tick refreshes the shadow only while _updateOnTick is set. Raycasts run at
 * most once per 0.1 seconds and are skipped while the parent stays still, and the last hit is
 * reused between casts. Inject must supply the client service before anything can show.
 */
using NorviRio.Core;
using Source.Core.ArmajetClientService;
using UnityEngine;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Tickers;

namespace Source.Game.VisualEffects.Player
{
    /// <summary>
    /// Renders a shadow underneath a character actor
    /// </summary>
    public sealed class ActorShadow : SYBEVANBehaviour, IInitialize, ITickable
    {
        [SerializeField] private SpriteRenderer _renderer;
        [SerializeField] private Transform _spriteTransform;
        [SerializeField] private bool _updateOnTick = false;

        /// <summary>
        /// Minimum seconds between raycasts, unless an update is forced.
        /// </summary>
        private const float RaycastInterval = 0.1f;
        
        private const float YPositionOffset = -0.733f;
        /// <summary>
        /// This value also sets the scale: the shadow shrinks to nothing as the hit distance
        /// reaches it.
        /// </summary>
        private const float MaxRayCastDistance = 6f;
        private bool _showing = false;
        
        private Vector3 _previousPosition;
        private Vector2 _normal;
        private Vector2 _normalRender;
        
        private Vector2 _positionRender;
        
        private float _lastCheck;
        private RayHit2D _hit;
        /// <summary>
        /// Kept between calls so frames without a new raycast reuse the previous hit.
        /// </summary>
        private bool _hasHit;

        private IArmajetClientService _zalbenexClientService;

        public Vector2 Normal => _normal;

        public bool UpdateOnTick
        {
            set => _updateOnTick = value;
        }

        /// <summary>
        /// The renderer starts hidden, so the shadow only appears after Display(true).
        /// </summary>
        public void Initialize()
        {
            if (_renderer == null)
            {
                LogError("Sprite Renderer not hooked up in the inspector! GameObject: {0}", name);
            }
            if (_spriteTransform == null)
            {
                LogError("Sprite Transform not hooked up in the inspector! GameObject: {0}", name);
            }
            if (_renderer != null)
            {
                _renderer.enabled = false;
            }
        }

        public void Inject(IArmajetClientService zalbenexClientService)
        {
            _zalbenexClientService = zalbenexClientService;
        }
        
        public void Tick()
        {
            if (_updateOnTick)
            {

                UpdateShadow(false);
            }
        }

        /// <summary>
        /// Returns straight away while the renderer is hidden, so Tick costs nothing for a shadow
        /// that is not shown.
        /// </summary>
        private void UpdateShadow(bool forceUpdate)
        {
            if (!_renderer.enabled)
            {
                return;
            }
            Arena gameArena = _zalbenexClientService?.GameInstance?.GameArena;
            if (gameArena != null)
            {
                // The parent's position is the source, because this object's own transform is
                // moved below to the shadow spot.
                Vector3 position = _transform.parent.position;

                // The squared threshold 0.001 means the parent must move about 0.03 units before a
                // new raycast is considered.
                if (forceUpdate || (_previousPosition - position).sqrMagnitude > 0.001f)
                {
                    if (forceUpdate || Time.time > _lastCheck + RaycastInterval)
                    {
                        _previousPosition = position;
                        _lastCheck = Time.time;

                        Vector2D startPosition = new Vector2D(position.x, position.y);
                        Vector2D endPosition = startPosition + new Vector2D(0f, -MaxRayCastDistance);
                        _hasHit = _zalbenexClientService.GameInstance.GameArena.Raycast(ref startPosition, ref endPosition, -1, out _hit);
                    }
                }
                if (_hasHit)
                {
                    _normal.x = _hit.Normal.X;
                    _normal.y = _hit.Normal.Y;
                    if (forceUpdate)
                    {
                        _normalRender.x = _normal.x;
                        _normalRender.y = _normal.y;
                    }
                    else
                    {
                        // Each call moves the drawn normal 20% toward the hit normal; going from
                        // (0,1) to (0.6,0.8), x becomes 0.12 after the first call.
                        _normalRender.x = MathUtils.Lerp(_normalRender.x, _normal.x, 0.2f);
                        _normalRender.y = MathUtils.Lerp(_normalRender.y, _normal.y, 0.2f);
                    }
                    _transform.rotation = Quaternion.FromToRotation(Vector3.up, _normalRender);
                    float yOffset = 2f - _normal.y;
                    // On flat ground (normal y 1) the scale is 2 at distance 0, 1 at distance 3
                    // and 0 at distance 6.
                    float scale = 2f * _normalRender.y * (MaxRayCastDistance - _hit.Distance) / MaxRayCastDistance;

                    float posX = position.x;
                    // If the parent is less than yOffset above the hit point, the shadow sits
                    // yOffset below the parent; otherwise it sits on the hit point. On flat ground
                    // yOffset is 1, so a parent 0.5 above the ground puts the shadow 0.5 below the
                    // ground.
                    float posY = position.y - _hit.Point.Y < yOffset ? position.y - yOffset : _hit.Point.Y;
                    // Moves under 2 units on both axes are smoothed at 0.2, while larger jumps
                    // snap straight to the target.
                    float lerpT = MathUtils.Abs(_positionRender.x - posX) < 2f && MathUtils.Abs(_positionRender.y - posY) < 2f ? 0.2f : 1.0f;
                    _positionRender.x = posX;
                    if (forceUpdate)
                    {
                        _positionRender.y = posY;
                    }
                    else
                    {
                        _positionRender.y = MathUtils.Lerp(_positionRender.y, posY, lerpT);
                    }
                    _transform.position = new Vector3( _positionRender.x, _positionRender.y, position.z);
                     _transform.localScale = new Vector3(scale, scale, 1f);
                    // Alpha is set to the scale, so the shadow fades as it shrinks with height.
                    _renderer.SetAlpha(scale);
                }
                else
                {
                    // With no ground within range, the shadow is made fully transparent but stays
                    // enabled.
                    _renderer.SetAlpha(0);
                }
            }
        }

        public void Dispose()
        {
            Display(false);
        }

        /// <summary>
        /// A change in visibility forces a full refresh that bypasses the movement check, the rate
        /// limit and the smoothing, so a newly shown shadow appears in place at once.
        /// </summary>
        public void Display(bool show)
        {
            bool forceUpdate = false;
            if (show != _showing)
            {
                if (_renderer != null)
                {
                    _renderer.enabled = show;
                }
                _showing = show;
                forceUpdate = true;
            }
            if (show)
            {
                UpdateShadow(forceUpdate);
            }
        }
    }
}
