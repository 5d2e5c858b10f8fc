/*
 * Pooled list row for one pilot. Populate sets its ID, image alpha, locked and equipped marks, and
 * the spinner it reports to. SetDownloading and SetImage hide and later restore the portrait, and
 * a button press is re-raised as MaximizeToggled carrying this entry. Whenever SpinnerCounter
 * toggles, the row asks that spinner to start or stop on its own target. Release clears the sprite
 * so a reused row shows no stale portrait.
 */
using UnityEngine;
using UnityEngine.UI;
using SYBEVAN.DependencyInjection.Factories;

namespace Source.Game.UI.Menus.Armory
{
    public sealed class PilotEntry : MonoPoolable, IMaximizableListElement
    {
        public event PressedHandler MaximizeToggled;
        public bool IsMaximized { get; private set; } = false;
        public int ID { get; private set; } = 0;
        public ReferenceCounter SpinnerCounter { get; private set; }

        [SerializeField] private PressedButton _button = null;
        [SerializeField] private Image _image = null;
        [SerializeField] private Image _lockedImage = null;
        [SerializeField] private GameObject _equippedLayout = null;
        [SerializeField] private GameObject _alertLayout = null;
        [SerializeField] private SpinnerTarget _spinnerTarget = null;

        private Spinner _spinner = null;

        /// <summary>
        /// Used as the image alpha, not a saturation value: a desaturated row keeps its RGB and
        /// drops to alpha 0.2.
        /// </summary>
        public const float DesaturationStrength = .2f;

        protected override void Awake()
        {
            base.Awake();

            if (_button != null)
            {
                _button.ButtonPressed += OnToggled;
            }

            // Created once in Awake, so the counter and its StateToggled handler persist across
            // every Populate call.
            SpinnerCounter = new ReferenceCounter();
            SpinnerCounter.StateToggled += OnCounterChanged;
        }

        public override void Release()
        {
            base.Release();

            if (_image != null)
            {
                _image.sprite = null;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            SpinnerCounter.StateToggled -= OnCounterChanged;

            if (_button != null)
            {
                _button.ButtonPressed -= OnToggled;
            }
        }

        public void Populate(int id, string name, bool desaturate, bool isLocked, bool isEquipped, Spinner spinner)
        {
            ID = id;
            _spinner = spinner;

            if (_image != null)
            {
                Color color = _image.color;
                // Only alpha changes; for a white image, desaturate true gives (1,1,1,0.2) and
                // false restores (1,1,1,1).
                color.a = desaturate ? DesaturationStrength : 1;
                _image.color = color;
            }

            if (_lockedImage != null)
            {
                _lockedImage.gameObject.SetActive(isLocked);
            }

            SetEquipped(isEquipped);
        }

        public void SetMaximized(bool isMaximized)
        {
        }
        
        public void SetEquipped(bool isEquipped)
        {
            if (_equippedLayout != null)
            {
                _equippedLayout.gameObject.SetActive(isEquipped);
            }
        }

        public void SetAlerted(bool isAlerted)
        {
            if (_alertLayout != null)
            {
                _alertLayout.gameObject.SetActive(isAlerted);
            }
        }

        public void SetDownloading()
        {
            if (_image != null)
            {
                _image.enabled = false;
            }
        }

        public void SetImage(Sprite sprite)
        {
            if (_image != null)
            {
                _image.enabled = true;
                _image.sprite = sprite;
            }
        }

        private void OnToggled(PressedButton button)
        {
            // The pressed button argument is ignored; listeners receive this entry instead.
            MaximizeToggled?.Invoke(this);
        }

        private void OnCounterChanged(bool waiting)
        {
            // Counter changes that arrive before Populate supplies a spinner are dropped and are
            // not replayed later.
            if (_spinner == null)
            {
                return;
            }

            _spinner.SetIsSpinning(waiting, _spinnerTarget, true);
        }
        public Sprite Sprite
        {
            get { return _image.sprite; }
        }
    }
}
