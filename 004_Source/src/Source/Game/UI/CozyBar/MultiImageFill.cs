using SYBEVAN;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.CozyBar
{
    public sealed class MultiImageFill : SYBEVANBehaviour
    {
        [SerializeField]
        private Image[] _images;

        /// <summary>
        /// Sets the fill amount of all images in the list.
        /// </summary>
        /// <param name="value">Fill value between between 0-1</param>
        public void SetFill(float value)
        {
            for (int i = 0; i < _images.Length; ++i)
            {
                if (_images[i] != null)
                {
                    _images[i].fillAmount = value;
                }
            }
        }
    }
}
