/*
 * Kinds of asset: prefabs and materials in resolution or team variants, outlines, HUD atlases,
 * card effects.
 */
namespace Source.Core.Util
{
    public enum AssetType
    {
        PrefabLowRes,
        PrefabHighRes,

        MaterialLowRes,
        MaterialTeamOne,
        MaterialTeamTwo,
        MaterialHighRes,
        MaterialHighResIBL,
        Outline,

        HUDSpriteAtlas,

        CardEffect
    }
}
