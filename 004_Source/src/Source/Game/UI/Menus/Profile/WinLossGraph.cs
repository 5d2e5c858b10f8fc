/*
 * Draws a result-history string onto three parallel arrays of bar images, turning on at most one
 * image per slot. The string's first character goes to the last slot, and slots past the string's
 * length are shown as ties.
 */
using SYBEVAN;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Profile
{
    public class WinLossGraph : SYBEVANBehaviour
    {
        [SerializeField] private Image[] _winBars;
        [SerializeField] private Image[] _lossBars;
        [SerializeField] private Image[] _tieBars;

        protected override void Awake()
        {
            base.Awake();
        }

        public void Graph(string winLossHistory)
        {
            // A null history is treated as empty, so every bar shows a tie.
            winLossHistory ??= string.Empty;

            // The slot count comes from the win array alone; the loss and tie arrays are indexed
            // with the same positions.
            int barLength = _winBars.Length;
            int historyLength = Mathf.Min(winLossHistory.Length, barLength);
            for (int i = 0; i < historyLength; i++)
            {
                // Reversed placement: "WLW" on five bars sets slot 4 to W, 3 to L and 2 to W, and
                // the loop below fills slots 1 and 0 with T.
                GraphBar(barLength - 1 - i, winLossHistory[i]);
            }

            for (int i = historyLength; i < barLength; i++)
            {
                GraphBar(barLength - 1 - i, 'T');
            }
        }

        private void GraphBar(int index, char winLoss)
        {
            // Any character other than W, L or T turns all three images off for that slot.
            _winBars[index].enabled = winLoss == 'W';
            _lossBars[index].enabled = winLoss == 'L';
            _tieBars[index].enabled = winLoss == 'T';
        }

        //The idea of this method is at debug time perform a validation on the arrays
        [System.Diagnostics.Conditional("DEBUG")]
        private void AssertAllArraysAreTheSameLength()
        {
            if ((_winBars?.Length != _lossBars?.Length) || (_lossBars?.Length != _tieBars?.Length))
            {
                LogError("Bar arrays are not of equal length!");
            }
        }
    }
}
