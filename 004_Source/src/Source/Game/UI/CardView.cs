/*
 * Displays a weapon or perk card with its name, a card image and a background sprite that the
 * visual data service loads asynchronously. SetWeapon and SetPerk return any sprites still held,
 * hide both images, advance a load counter and start two loads. Each load's callbacks carry the
 * counter value they started with. Callbacks from an older load release their sprite and change
 * nothing. Held sprites are released through whichever of the weapon or perk visual data fields is
 * set. A weapon whose visual data carries perk visual data is displayed as that perk.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.ResourceServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI
{
    public sealed class CardView : SYBEVANBehaviour, IInitialize
    {
        private const int JepackDeathID = 1001;
        /// <summary>
        /// Alpha that SetCardTint gives both images when the item is not owned. Owned items get an
        /// alpha of 1.
        /// </summary>
        private const float DesaturationStrength = 0.2f;
        private IVisualDataService _visualDataService;
        private IDataService _dataService;
        private PerkVisualData _perkVisualData;
        private WeaponVisualData _weaponVisualData;
        /// <summary>
        /// Each flag is set from the fullyLoaded value of its own callback and is reset to false
        /// when a load starts. The image is shown only when both flags are true.
        /// </summary>
        private bool _cardDownloaded;
        private bool _backgroundDownloaded;
        /// <summary>
        /// These are the sprites the service has currently handed out. ReleaseSprites returns them
        /// through _weaponVisualData or _perkVisualData, so those fields must still name the owning
        /// item when it runs.
        /// </summary>
        private Sprite _cardSprite;
        private Sprite _cardBackgroundSprite;
        /// <summary>
        /// Incremented as each load starts. Every callback keeps the value it was started with and
        /// drops its result once the counter has moved on.
        /// </summary>
        private int _loadRoutineID;

        [SerializeField]
        private Image _background;

        [SerializeField]
        private Image _image;

        [SerializeField]
        private TextMeshProUGUI _name;

        public delegate void LoadedHandler();

        /// <summary>
        /// Raised only after the card image is fully loaded. UpdateCardImage raises it only if the
        /// background is also loaded, and UpdateCardBackground raises it regardless. Later
        /// callbacks for the same load raise it again.
        /// </summary>
        public event LoadedHandler Loaded;

        [Inject]
        public IVisualDataService VisualDataService
        {
            set => _visualDataService = value;
        }

        [Inject]
        public IDataService DataService
        {
            set => _dataService = value;
        }

        public Image WeaponCardImage => _image;

        /// <summary>
        /// The card image stays hidden until a sprite arrives. The background is reset to opaque
        /// white.
        /// </summary>
        protected override void Awake()
        {
            if (_image != null)
            {
                _image.enabled = false;
            }

            if (_background != null)
            {
                _background.color = Color.white;
            }
        }

        /// <summary>
        /// Only logs missing injections; it neither throws nor blocks later calls.
        /// </summary>
        public void Initialize()
        {
            if (_visualDataService == null)
            {
                LogError("injection failed, IVisualDataService is null.");
            }

            if (_dataService == null)
            {
                LogError("injection failed, reference to IDataService is null.");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Must run before the fields are cleared, because ReleaseSprites needs the visual data
            // to return each sprite.
            ReleaseSprites();

            _visualDataService = null;
            _weaponVisualData = null;
            _perkVisualData = null;
        }

        /// <summary>
        /// Changes only alpha and keeps RGB: 1 when owned, 0.2 otherwise, on both images.
        /// </summary>
        public void SetCardTint(bool isOwned)
        {
            if (_image != null)
            {
                Color color = _image.color;
                color.a = isOwned ? 1f : DesaturationStrength;
                _image.color = color;
            }

            if (_background != null)
            {
                Color color = _background.color;
                color.a = isOwned ? 1f : DesaturationStrength;
                _background.color = color;
            }
        }

        public void SetWeapon(int id)
        {
            if (_dataService != null)
            {
                SetWeapon(_dataService.GetWeapon(id));
            }
        }

        /// <summary>
        /// The name is shown at once. Sprites from the previous item are returned, both images are
        /// hidden and both loads start. If the visual data has perk visual data, the card goes
        /// through SetPerk(int), which looks the perk up through the data service and loads perk
        /// sprites instead.
        /// </summary>
        public void SetWeapon(Weapon data)
        {
            if (data == null || _visualDataService == null)
            {
                return;
            }

            if (_name != null)
            {
                _name.text = data.Name;
            }

            // Must run before _weaponVisualData is replaced; otherwise the held sprites would be
            // released against the new item.
            ReleaseSprites();
            _weaponVisualData = _visualDataService.GetWeapon(data.ID);

            if (_weaponVisualData != null)
            {
                HideSprites();

                _cardDownloaded = false;
                _backgroundDownloaded = false;

                if (_weaponVisualData.PerkVisualData != null)
                {
                    SetPerk(_weaponVisualData.PerkVisualData.ID);
                }
                else
                {
                    // The lambdas capture locals rather than the fields, so each callback compares
                    // and releases against the load that started it. Example: SetWeapon(A) takes
                    // ID 1 and SetWeapon(B) takes ID 2. When A's late callback arrives with ID 1,
                    // it no longer matches, and its sprite goes back under A's visual data.
                    int loadRoutineID = ++_loadRoutineID;
                    WeaponVisualData weaponVisualData = _weaponVisualData;
                    _visualDataService.LoadWeaponCardBackground(weaponVisualData, (a, b) => OnWeaponCardBackgroundLoaded(loadRoutineID, weaponVisualData, a, b));
                    _visualDataService.LoadWeaponCardSprite(weaponVisualData, (a, b) => OnWeaponCardImageLoaded(loadRoutineID, weaponVisualData, a, b));
                }
            }
        }

        public void SetPerk(int id)
        {
            if (_dataService != null)
            {
                SetPerk(_dataService.GetPerk(id));
            }
        }

        /// <summary>
        /// Follows the same flow as the weapon path but always loads perk sprites, including when
        /// called from SetWeapon for a weapon that has perk visuals.
        /// </summary>
        public void SetPerk(Perk perk)
        {
            if (perk == null || _visualDataService == null)
            {
                return;
            }

            if (_name != null)
            {
                _name.text = perk.Name;
            }

            // Runs while _weaponVisualData is still set, so sprites from a weapon card go back
            // through the weapon release calls. Nulling it afterwards sends later releases to the
            // perk branch.
            ReleaseSprites();
            _weaponVisualData = null;
            _perkVisualData = _visualDataService.GetPerk(perk.ID);

            if (_perkVisualData != null)
            {
                HideSprites();

                _cardDownloaded = false;
                _backgroundDownloaded = false;

                int loadRoutineID = ++_loadRoutineID;
                PerkVisualData perkVisualData = _perkVisualData;
                _visualDataService.LoadPerkCardBackground(perkVisualData, (a, b) => OnPerkCardBackgroundLoaded(loadRoutineID, perkVisualData, a, b));
                _visualDataService.LoadPerkCardSprite(perkVisualData, (a, b) => OnPerkCardImageLoaded(loadRoutineID, perkVisualData, a, b));
            }
        }

        /// <summary>
        /// Returns held sprites and empties both images, disabling each one only if it had a
        /// sprite. _loadRoutineID is left unchanged, so callbacks from a load still in progress
        /// still match and will show their sprites.
        /// </summary>
        public void ClearSprite()
        {
            ReleaseSprites();

            if (_image != null && _image.sprite != null)
            {
                _image.sprite = null;
                _image.enabled = false;
            }

            if (_background != null && _background.sprite != null)
            {
                _background.sprite = null;
                _background.enabled = false;
            }

            _perkVisualData = null;
            _weaponVisualData = null;
        }

        private void HideSprites()
        {
            if (_image != null)
            {
                _image.enabled = false;
            }

            if (_background != null)
            {
                _background.enabled = false;
            }
        }

        /// <summary>
        /// The weapon branch runs first and nulls the sprites. If both visual data fields are set,
        /// the perk branch finds nothing left to release.
        /// </summary>
        private void ReleaseSprites()
        {
            if (_weaponVisualData != null && _visualDataService != null)
            {
                if (_cardSprite != null)
                {
                    _visualDataService.ReleaseWeaponCardSprite(_weaponVisualData, _cardSprite);
                    _cardSprite = null;
                }

                if (_cardBackgroundSprite != null)
                {
                    _visualDataService.ReleaseWeaponCardBackground(_weaponVisualData, _cardBackgroundSprite);
                    _cardBackgroundSprite = null;
                }
            }

            if (_perkVisualData != null)
            {
                if (_cardSprite != null)
                {
                    _visualDataService.ReleasePerkCardSprite(_perkVisualData, _cardSprite);
                    _cardSprite = null;
                }

                if (_cardBackgroundSprite != null)
                {
                    _visualDataService.ReleasePerkCardBackground(_perkVisualData, _cardBackgroundSprite);
                    _cardBackgroundSprite = null;
                }
            }
        }

        /// <summary>
        /// The image and the background object become visible together, and only once both parts
        /// report fullyLoaded. A partial sprite is assigned but stays hidden.
        /// </summary>
        private void UpdateCardImage(Sprite sprite, bool fullyLoaded)
        {
            _cardDownloaded = fullyLoaded;
            _cardSprite = sprite;

            bool show = _cardDownloaded && _backgroundDownloaded;

            if (_image != null)
            {
                _image.sprite = sprite;
                _image.enabled = show;
            }

            if (_background != null)
            {
                _background.enabled = show;
                _background.gameObject.SetActive(show);
            }

            if (show)
            {
                Loaded?.Invoke();
            }
        }

        /// <summary>
        /// Visibility here follows the card image alone. The background object is active and the
        /// image enabled once the card is fully loaded, while the background image is enabled by
        /// its own fullyLoaded value.
        /// </summary>
        private void UpdateCardBackground(Sprite sprite, bool fullyLoaded)
        {
            _backgroundDownloaded = fullyLoaded;
            _cardBackgroundSprite = sprite;

            bool show = _cardDownloaded;

            if (_background != null)
            {
                _background.sprite = sprite;
                _background.enabled = fullyLoaded;
                _background.gameObject.SetActive(show);
            }

            if (_image != null)
            {
                _image.enabled = show;
            }

            if (show)
            {
                Loaded?.Invoke();
            }
        }

        /// <summary>
        /// For a superseded load, a fully loaded sprite is handed back at once because this view
        /// will never hold it. Non-final sprites are not released here. The three callbacks below
        /// follow the same rule.
        /// </summary>
        private void OnWeaponCardImageLoaded(int loadRoutineID, WeaponVisualData visualData, Sprite sprite, bool fullyLoaded)
        {
            if (loadRoutineID != _loadRoutineID)
            {
                if (fullyLoaded && sprite != null)
                {
                    _visualDataService.ReleaseWeaponCardSprite(visualData, sprite);
                }

                return;
            }

            UpdateCardImage(sprite, fullyLoaded);
        }

        private void OnPerkCardImageLoaded(int loadRoutineID, PerkVisualData visualData, Sprite sprite, bool fullyLoaded)
        {
            if (loadRoutineID != _loadRoutineID)
            {
                if (fullyLoaded && sprite != null)
                {
                    _visualDataService.ReleasePerkCardSprite(visualData, sprite);
                }

                return;
            }

            UpdateCardImage(sprite, fullyLoaded);
        }

        private void OnWeaponCardBackgroundLoaded(int loadRoutineID, WeaponVisualData visualData, Sprite sprite, bool fullyLoaded)
        {
            if (loadRoutineID != _loadRoutineID)
            {
                if (fullyLoaded && sprite != null)
                {
                    _visualDataService.ReleaseWeaponCardBackground(visualData, sprite);
                }

                return;
            }

            UpdateCardBackground(sprite, fullyLoaded);
        }

        private void OnPerkCardBackgroundLoaded(int loadRoutineID, PerkVisualData visualData, Sprite sprite, bool fullyLoaded)
        {
            if (loadRoutineID != _loadRoutineID)
            {
                if (fullyLoaded && sprite != null)
                {
                    _visualDataService.ReleasePerkCardBackground(visualData, sprite);
                }

                return;
            }

            UpdateCardBackground(sprite, fullyLoaded);
        }
    }
}
