/*
 * Switches a serialized list of objects on or off together; when switching off, each object's
 * SYBEVANLight is also removed from LightController.
 */
using SYBEVAN;
using System.Collections.Generic;
using Source.Game.Graphics;
using UnityEngine;

namespace Source.Game.PhotoStudio
{
    public sealed class LightContainer : SYBEVANBehaviour
    {
        [SerializeField] private List<GameObject> _assets;

        public void Activate(bool active)
        {
            for (int i = 0; i < _assets.Count; i++)
            {
                GameObject asset = _assets[i];
                SYBEVANLight light = asset.GetComponent<SYBEVANLight>();
                
                asset.SetActive(active);
                
                // Objects without a SYBEVANLight are only toggled.
                if (light != null && !active)
                {
                    LightController.RemoveLight(light);
                }
            }
        }
    }
}
