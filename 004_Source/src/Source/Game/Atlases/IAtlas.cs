using System;
using UnityEngine;

namespace Source.Game.Atlases
{
#pragma warning disable CS0618 // Type or member is obsolete
    /// <summary>
    /// Sprites are looked up by name; derived atlases add numeric lookups by level or badge ID.
    /// </summary>
    public interface IAtlas : IDisposable
    {
        Sprite GetSprite(string name);
    }

    public interface IRankAtlas : IAtlas, IDisposable
    {
        Sprite GetSprite(int levelID);
    }

    public interface IBadgeAtlas : IAtlas, IDisposable
    {
        Sprite GetSprite(int badgeID);
    }

    public interface IGameModeSpriteAtlas : IDisposable
    {
        Sprite GetGameModeSprite(string name);
    }
}
