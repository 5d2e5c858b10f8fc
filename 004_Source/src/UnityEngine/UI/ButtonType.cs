using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Source.Game.Data;

namespace UnityEngine.UI
{
    //A enum used to specify the type of this button behaves
    public enum ButtonType
    {
        /// <summary>
        /// Chooses which of these behaviours the button follows.
        /// </summary>
        Single,//Behaves same as traditional button
        MultiTap, //Behaves as a button which can be tapped/clicked multiple times
        OnRelease, //Button which is triggered only when released
    }
}
