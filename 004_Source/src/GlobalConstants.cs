/// <summary>
/// Holds the weapon asset folder path and the material file extension as shared read-only strings.
/// </summary>
public static class GlobalConstants
{
    public static readonly string WeaponAssetRoot =
        "Assets/Contents/Weapons/";

    public static readonly string WeaponMatExtension =
        ".mat";
}
