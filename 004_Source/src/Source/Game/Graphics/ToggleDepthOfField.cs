/*
 * On Awake, chooses between two camera setups. With the flag on, the second camera is activated,
 * the main camera clears only depth and stops drawing the Background layer. With the flag off, the
 * second camera is deactivated, the main camera clears to solid black and draws Background.
 * Nothing changes unless both cameras are assigned.
 */
using UnityEngine;

namespace Source.Game.Graphics
{
    public class ToggleDepthOfField : MonoBehaviour
    {
        public Camera _mainCamera;
        public Camera _depthOfFieldCamera;

        public bool _enableDepthOfField;

        private void Awake()
        {
            if ((_mainCamera != null) && (_depthOfFieldCamera != null))
            {
                _mainCamera.clearFlags = (_enableDepthOfField == true) ? CameraClearFlags.Depth : CameraClearFlags.SolidColor;
                _mainCamera.backgroundColor = Color.black;
                _depthOfFieldCamera.gameObject.SetActive(_enableDepthOfField);

                if (_enableDepthOfField == true)
                {
                    // Clearing that layer's bit removes Background from the main camera's culling
                    // mask, while the line below sets the bit again.
                    _mainCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("Background"));
                }
                else
                {
                    _mainCamera.cullingMask |= 1 << LayerMask.NameToLayer("Background");
                }
            }
        }
    }
}
