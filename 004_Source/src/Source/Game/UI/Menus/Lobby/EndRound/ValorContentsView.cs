/*
 * Shows the change in valor after a round: the animated total runs from the old value to the new
 * one, and a text shows the difference. Awake only logs missing references.
 */
using SYBEVAN;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Menus.Lobby.EndRound
{
    public sealed class ValorContentsView : SYBEVANBehaviour
    {
        [SerializeField]
        private AE_AnimateNumber _valorTotal;

        [SerializeField]
        private TMP_Text _valorGained;

        protected override void Awake()
        {
            base.Awake();

            if (_valorTotal == null)
            {
                LogError(
                    "_valorTotal is null!");
            }

            if (_valorGained == null)
            {
                LogError(
                    "_valorGained is null!");
            }
        }

        public void Populate(int oldValor, int newValor)
        {
            if (_valorTotal != null)
            {
                // Only the start and end values are set here.
                _valorTotal.startValue = oldValor;
                _valorTotal.endValue = newValor;
            }

            if (_valorGained != null)
            {
                int gained = newValor - oldValor;

                // Zero and positive values get an explicit "+", while negatives keep the "-" from
                // int formatting: 50 gives "+50", 0 gives "+0" and -20 gives "-20".
                string plus = gained >= 0 ? "+" : string.Empty;
                _valorGained.text = plus + gained;
            }
        }
    }
}
