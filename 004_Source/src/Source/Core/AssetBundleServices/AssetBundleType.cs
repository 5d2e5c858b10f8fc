/*
 * Names the asset bundle categories, from arenas and audio to the shared weapon and character
 * bundles.
 */
namespace Source.Core.AssetBundleServices
{
    public enum AssetBundleType
    {
    	arenas,
    	audio,
    	vfx,
    	data,
    	arenasCommon,
    	arenas_tutorial,
        shaders,
        materials,
    	weapons_shared,
    	characters_shared,
    	weapons,
    }
}
