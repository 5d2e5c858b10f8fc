/*
 * Describes an equippable item by its asset bundle, menu and in-game prefab names, material
 * variants, card sprite and atlas, photo settings and other card assets. ID, CardSprite and
 * CardSpriteAtlas are its only settable members.
 */
using Source.Game.UI.PhotoStudio;

namespace Source.Game.UI
{
    public interface IEquippable
    {
        int ID { get; set; }

        string AssetBundleName { get; }
        string MenuPrefab { get; }
        string InGamePrefab { get; }

        string MaterialLowRes { get; }
        string MaterialHighRes { get; }
        string MaterialHighResIBL { get; }
        string CardSprite { get; set; }
        string CardSpriteAtlas { get; set; }

        PhotoSettingsData CardPhotoSettings { get; }

        string Outline { get; }
        string MaterialTeamOne { get; }
        string MaterialTeamTwo { get; }
        string CardEffect { get; }
        string CardBackground { get; }
    }
}
