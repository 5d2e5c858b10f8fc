/*
 * Empty internal class with no members and no behaviour.
 */
using Source.Game.UI.Menus.CustomGames;
using SYBEVAN.DependencyInjection;
using UnityEngine;

namespace Source.Game.UI.Menus.Settings
{
  internal sealed class SteamSettings
  {}
}
