/*
 * Callback signature that receives one Unity UI Slider and returns nothing.
 */
using UnityEngine.UI;

namespace Source.Game.UI
{
    public delegate void SliderEnabled(Slider slider);
}
