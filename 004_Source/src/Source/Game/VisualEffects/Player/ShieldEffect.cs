/*
 * Shows a shield sprite on a player and fades it by shield strength relative to ShieldMax from the
 * injected RoomConfig. Initialize only reports a missing config, and Dispose drops it. ChangeAlpha
 * does nothing until both the sprite and the config are present.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.WebServices.Data;
using UnityEngine;

namespace Source.Game.VisualEffects.Player
{
    public sealed class ShieldEffect : SYBEVANBehaviour
    {
        #region Private Fields
        private RoomConfig _roomConfig;
        #endregion Private Fields
        #region Serialized Fields
        [SerializeField] private SpriteRenderer _spriteRenderer;
        #endregion Serialized Fields
        #region Injected Properties
        [Inject] public RoomConfig RoomConfig
        {
            get { return _roomConfig; }
            set { _roomConfig = value; }
        }
        #endregion Injected Properties

        #region Helper Methods
        public void Initialize()
        {
            if (_roomConfig == null)
            {
                LogError("Room config not injected!");
            }
        }

        public void Dispose()
        {
            _roomConfig = null;
        }

        public void Display(bool show)
        {
            if (_spriteRenderer != null)
            {
                // Visibility is set directly on every call, with no change check as in the
                // animated effects.
                _spriteRenderer.enabled = show;
            }
        }

        public void ChangeAlpha(int currentAmount)
        {
            // Without the config there is no maximum to scale against, so the colour is left
            // untouched.
            if (_spriteRenderer != null && _roomConfig != null)
            {
                Color c = _spriteRenderer.color;
                c.a = currentAmount / _roomConfig.ShieldMax;
                _spriteRenderer.color = c;
            }
        }

        public void Parent(Transform transform)
        {
            // A null parent is passed straight to SetParent, which detaches the effect, and the
            // effect is then placed at zero local position.
            if (_transform != null)
            {
                _transform.SetParent(transform);
                _transform.localPosition = Vector3.zero;
            }
        }
        #endregion Helper Methods
    }
}
