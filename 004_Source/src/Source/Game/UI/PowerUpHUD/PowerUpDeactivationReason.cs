/*
 * Reasons a power-up ended. Invalid is -1, and Num is 4, the count of the reasons Success through
 * Death.
 */
using Source.Core.WebServices;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.PowerUpHUD
{
    public enum PowerUpDeactivationReason
    {
        Invalid = -1,
        Success = 0,
        Expired = 1,
        Fail = 2,
        Death = 3,
        Num = 4,
    }
}
