/*
 * Plays a one-off crafting animation with a given weapon sprite. The start call copies the sprite,
 * brings the slam image to the front, sets the Craft trigger and listens for the sequence-done
 * notice. That notice raises the completion event, clears the playing flag and removes the
 * listener.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI
{
    public class WeaponCraftingAnimation : MonoBehaviour
    {    
        [SerializeField]
        private Image _weaponSlamRoot;
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private AE_SequenceDone _sequenceDone;

        public CraftingAnimationComplete CraftingAnimationCompleteEvent;

        private bool _isPlaying;

        public void StartCraftingAnimation(Image weaponImage)
        {
            // Calls made while the animation plays are ignored, so only one listener is ever
            // subscribed at a time.
            if (!_isPlaying)
            {
                _isPlaying = true;
                _weaponSlamRoot.sprite = weaponImage.sprite;
                _weaponSlamRoot.rectTransform.SetAsLastSibling();
                _animator.SetTrigger("Craft");
                _sequenceDone.SequenceDone += OnSequenceDone;
            }
        }

        private void OnSequenceDone()
        {
            CraftingAnimationCompleteEvent?.Invoke();
            _isPlaying = false;
            _sequenceDone.SequenceDone -= OnSequenceDone;
        }
    }
}
