/*
 * Shows or hides a CanvasGroup as a whole: alpha, interactivity and raycast blocking follow one
 * flag, so a hidden group is unclickable; null is ignored.
 */
using UnityEngine;
using SYBEVAN.Logging;

namespace UnityEngine
{
    public static class CanvasGroupExtensions
    {
        public static void Display(this CanvasGroup group, bool show)
        {
            if (group != null)
            {
                group.alpha = show ? 1f : 0f;
                group.interactable = show;
                group.blocksRaycasts = show;
            }
        }
    }
}
