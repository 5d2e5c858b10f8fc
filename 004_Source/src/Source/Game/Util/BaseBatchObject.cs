/*
 * Puts this object's renderer on a shared batch material. For a sprite renderer, it also builds a
 * new sprite from the texture region that the RegionAtlas gives.
 */
using UnityEngine;

namespace Source.Game.Util
{
    public class BaseBatchObject : MonoBehaviour, IBatchObject
    {
        [SerializeField]
        private string _batchId;

        public string BatchID => _batchId;

        public void SetBatchInfo(Material batchMaterial, RegionAtlas regionInfo)
        {
            var renderer = GetComponent<Renderer>();
            if (renderer != null)
            {
                var spriteRenderer = renderer as SpriteRenderer;
                renderer.material = batchMaterial;
                if (spriteRenderer != null)
                {
                    // The pivot works out to (0.5, 0.5), the centre: a width of 64 gives 64 / 2 /
                    // 64 = 0.5. The sprite uses 32 pixels per unit and reads the material's main
                    // texture as a Texture2D.
                    spriteRenderer.sprite = Sprite.Create(batchMaterial.mainTexture as Texture2D, new Rect(regionInfo._x, regionInfo._y, regionInfo._width, regionInfo._height), new Vector2(regionInfo._width / 2.0f / regionInfo._width, regionInfo._height / 2.0f / regionInfo._height), 32f, 0u, SpriteMeshType.Tight);
                }
            }
            else
            {
                Debug.LogErrorFormat("{0} does not own a renderer component.", name);
            }
        }
    }
}
