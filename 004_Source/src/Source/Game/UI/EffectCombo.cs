/*
 * Sets one alpha on every RawImage in the array, copying each color so its RGB stays unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI
{
    public class EffectCombo : MonoBehaviour
    {
        [SerializeField]
        private RawImage[] _effectCombo;


        public void SetAlpha(float alpha)
        {
            foreach(RawImage effect in _effectCombo)
            {
                Color color = effect.color;
                color.a = alpha;
                effect.color = color;
            }

        }
    }
}
