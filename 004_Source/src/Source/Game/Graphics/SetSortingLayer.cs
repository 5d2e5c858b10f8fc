/*
 * On Start, gives every Renderer on this object and its children the same sorting layer and order
 * in layer. Later changes to the fields have no effect.
 */
using UnityEngine;

namespace Source.Game.Graphics
{
    public class SetSortingLayer : MonoBehaviour
    {
        [SerializeField] private int _orderInLayer;
        [SerializeField] private SortingLayer _sortingLayer;
        
        private void Start ()
        {
            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
            foreach (Renderer item in renderers)
            {
                if (item != null)
                {
                    // The serialized value is cast to an index into Unity's sorting-layer list, so
                    // its order has to match the project's layer order.
                    item.sortingLayerName = UnityEngine.SortingLayer.layers[(int)_sortingLayer].name;
                    item.sortingOrder = _orderInLayer;
                    // The ID is resolved from the name that was just set, so the renderer's layer
                    // name and ID agree.
                    item.sortingLayerID = UnityEngine.SortingLayer.NameToID(item.sortingLayerName);
                }
            }
        } 
    }
}
