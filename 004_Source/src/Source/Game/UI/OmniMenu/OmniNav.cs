/*
 * Three navigation targets for the menu: guided play, inbox and friends.
 */
using Source.Core.WebServices;
using Source.Game.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.OmniMenu
{
    public enum OmniNav
    {
        GuidedPlay,
        Inbox,
        Friends
    }
}
