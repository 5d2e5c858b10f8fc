/*
 * Lets a resource manager load a Unity object of a requested type by path from a bundle.
 */
namespace I2.Loc
{
	public interface IResourceManager_Bundles
	{
		UnityEngine.Object LoadFromBundle(string path, System.Type assetType);
	}
}
