/*
 * A pressed button that shows one playlist's name and description and carries that Playlist for
 * the play view to report on selection. As an IPoolable it has Create and Release hooks, which
 * switch both the Active flag and the GameObject. PlaylistButtonFactory just passes the prefab and
 * an initial size, 10 by default, to MonoFactory.
 */
using Source.Core.WebServices.Data;
using Source.Game.UI;
using UnityEngine;
using UnityEngine.UI;
using SYBEVAN.DependencyInjection.Factories;
using TMPro;

namespace Source.Game.Home.Play
{
    public sealed class PlaylistButton : PressedButton, IPoolable
    {
        [SerializeField]
        private TextMeshProUGUI _title = null;

        [SerializeField] 
        private TextMeshProUGUI _subTitle;

        private Playlist _data = null;

        private bool _active;

        
        public Playlist Data => _data;

        public bool Active => _active;

        /// <summary>
        /// The data is stored even when null; then the texts keep their earlier values. The sprite
        /// is applied in either case, so a null sprite clears the image.
        /// </summary>
        public void Configure(Playlist data, Sprite buttonSprite)
        {
            _data = data;

            if (_data != null)
            {
                if (_title != null)
                {
                    _title.text = _data.Name;
                }

                if (_subTitle != null)
                {
                    _subTitle.text = _data.Description;
                }
            }
            
            if (image != null)
            {
                image.sprite = buttonSprite;
            }
        }

        public void Create()
        {
            _active = true;
            gameObject.SetActive(true);
        }

        public void Release()
        {
            _active = false;
            gameObject.SetActive(false);
        }
    }
    
    public sealed class PlaylistButtonFactory : MonoFactory<PlaylistButton>
    {
        public PlaylistButtonFactory(PlaylistButton prefab, int initialSize = 10) : base(prefab, initialSize)
        {
        }
    }
}
