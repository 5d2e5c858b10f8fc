/*
 * Pooled kill log row that shows either a kill (shooter name, weapon icon, victim name, optional
 * prefix icon) or one line of text with an optional tinted prefix icon. ScrollingKillLog spawns it
 * and calls one Init overload. It then drives the row's alpha each frame and calls ClearSprite
 * before returning it to the pool. Create and Release keep the row transparent between uses.
 */
using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.DependencyInjection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.KillLog
{
    public class KillLogEntry : MonoPoolable, IInitialize
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private TextMeshProUGUI _shooterName;
        [SerializeField] private Image _weaponImage;
        [SerializeField] private TextMeshProUGUI _victimName;
        [SerializeField] private Image _prefixImage;
        
        public Sprite Sprite { get; private set; }

        /// <summary>
        /// Logs each missing serialized reference; _prefixImage is not checked here, and every use
        /// of it below is null-guarded.
        /// </summary>
        public void Initialize()
        {
            if (_canvasGroup == null)
            {
                LogError("Canvas group reference not set! GameObject: {0}", name);
            }

            if (_shooterName == null)
            {
                LogError("Shooter name reference not set! GameObject: {0}", name);
            }

            if (_weaponImage == null)
            {
                LogError("Weapon image reference not set! GameObject: {0}", name);
            }

            if (_victimName == null)
            {
                LogError("Victim name reference not set! GameObject: {0}", name);
            }
        }

        /// <summary>
        /// Spawned rows start fully transparent until ScrollingKillLog.Update sets their alpha.
        /// </summary>
        public override void Create()
        {
            _active = true;
            _canvasGroup.alpha = 0f;
        }

        /// <summary>
        /// Released rows are also made transparent, and _active is cleared.
        /// </summary>
        public override void Release()
        {
            _active = false;
            _canvasGroup.alpha = 0f;
        }

        /// <summary>
        /// Kill layout. Rows are pooled, and the text overload hides the victim and weapon and
        /// tints the prefix. This overload therefore turns those back on and resets the prefix
        /// colour to white.
        /// </summary>
        public void Init(string shooterName, Color shooterColor, string victimName, Color victimColor, Sprite weaponImage, Sprite prefixImage)
        {
            if (_shooterName != null)
            {
                _shooterName.SetText(shooterName);
                _shooterName.color = shooterColor;
                // The rect is resized to the text's preferred size so the label fits the name.
                _shooterName.rectTransform.sizeDelta = _shooterName.GetPreferredValues(shooterName);
            }
            
            if (_victimName != null)
            {
                _victimName.gameObject.SetActive(true);
                _victimName.SetText(victimName);
                _victimName.color = victimColor;
                _victimName.rectTransform.sizeDelta = _victimName.GetPreferredValues(victimName);
            }
            
            if (_weaponImage != null)
            {
                _weaponImage.gameObject.SetActive(true);
                _weaponImage.sprite = weaponImage;
            }

            if (_prefixImage != null)
            {
                // The prefix is shown only when a sprite is given; a kill without a streak hides
                // it.
                _prefixImage.gameObject.SetActive(prefixImage != null);
                _prefixImage.color = Color.white;
                _prefixImage.sprite = prefixImage;
            }
        }
        
        /// <summary>
        /// Single-line layout: the whole rich-text message goes in the shooter label, in white so
        /// the inline colour tags set the colours, while the victim name and weapon icon are
        /// hidden.
        /// </summary>
        public void Init(string text, Sprite prefixSprite, Color prefixSpriteColor)
        {
            if (_shooterName != null)
            {
                _shooterName.SetText(text);
                _shooterName.color = Color.white;
                _shooterName.rectTransform.sizeDelta = _shooterName.GetPreferredValues(text);
            }
            
            if (_victimName != null)
            {
                _victimName.gameObject.SetActive(false);
            }
            
            if (_weaponImage != null)
            {
                _weaponImage.gameObject.SetActive(false);
            }

            if (_prefixImage != null)
            {
                _prefixImage.gameObject.SetActive(prefixSprite != null);
                _prefixImage.sprite = prefixSprite;
                _prefixImage.color = prefixSpriteColor;
            }
        }

        /// <summary>
        /// Called before the row goes back to the pool so it no longer holds the weapon outline
        /// sprite.
        /// </summary>
        public void ClearSprite()
        {
            if (_weaponImage != null)
            {
                _weaponImage.sprite = null;
            }
        }
        
        /// <summary>
        /// Set every frame by ScrollingKillLog for the fade-out; 1 is opaque and 0 is invisible.
        /// </summary>
        public void SetAlpha(float alpha)
        {
            _canvasGroup.alpha = alpha;
        }
    }
}
