/*
 * Shows one price on a cost button as amount text, a currency icon and a tinted backing. The two
 * outer overloads reduce their input to a currency type and amount and pass it to the (type,
 * amount, enabled) overload, which writes the visuals or hides the whole object. The bundle
 * overload then tints the text by affordability after that call. Colors and sprites come from the
 * serialized _currencies and _customColors lookups.
 */
using TMPro;
using SYBEVAN.WebServices.Data;
using UnityEngine;
using UnityEngine.UI;
using SYBEVAN;
using Source.Core.Util;

namespace Source.Game.UI.Menus.Armory
{
    public sealed class ButtonCost : SYBEVANBehaviour
    {
        [SerializeField] private Image _backing;
        [SerializeField] private Image _icon;
        [SerializeField] private TMP_Text _text;

        /// <summary>
        /// Maps a currency type to its backing color and icon sprite; the array overload does
        /// nothing while this is unassigned.
        /// </summary>
        [SerializeField] private Currencies _currencies;
        [SerializeField] private CustomColors _customColors;

        /// <summary>
        /// Only costs[0] is shown; a null or empty array leaves the button as it was rather than
        /// hiding it. E.g. costs {Gold 50, Paragon 3} shows 50 with gold styling.
        /// </summary>
        public void Populate(Source.Core.WebServices.Data.CurrencyData[] costs, bool enabled = true)
        {
            // We assume only first currency will be show. This is a visual stopgap as of feature complete.
            if (costs != null && _currencies != null && costs.Length > 0)
            {
                Source.Core.WebServices.Data.CurrencyData costData = costs[0];
                Populate(costData.Type, costData.Amount, enabled);
            }
        }

        /// <summary>
        /// A null bundle leaves the button untouched.
        /// </summary>
        public void Populate(StoreBundleData bundleData, bool canAfford, bool enabled = true)
        {
            if (bundleData != null)
            {
                Source.Core.WebServices.Data.CurrencyType currencyType;
                int amount;

                // Only one currency type per item.
                if (bundleData.PriceGold > 0)
                {
                    amount = bundleData.PriceGold;
                    currencyType = Source.Core.WebServices.Data.CurrencyType.Gold;
                }
                else if (bundleData.PriceParagon > 0)
                {
                    amount = bundleData.PriceParagon;
                    currencyType = Source.Core.WebServices.Data.CurrencyType.Paragon;
                }
                else
                {
                    amount = 0;
                    currencyType = Source.Core.WebServices.Data.CurrencyType.Invalid;
                }

                Populate(currencyType, amount, enabled);

                // Only this overload sets the text color, so the other overloads keep whatever
                // color an earlier bundle call left.
                if (_text != null)
                {
                    // Override if we can't afford it.
                    _text.color = canAfford ? Color.white : _customColors.RedModStat;
                }
            }
        }

        /// <summary>
        /// Invalid deactivates the GameObject, and any other type reactivates it, so repopulating a
        /// hidden button with a valid type brings it back.
        /// </summary>
        public void Populate(Source.Core.WebServices.Data.CurrencyType currencyType, int amount, bool enabled)
        {
            if (currencyType != Source.Core.WebServices.Data.CurrencyType.Invalid)
            {
                gameObject.SetActive(true);

                if (_text != null)
                {
                    _text.text = amount.ToString();
                }

                // When not enabled, the backing turns RedModStat instead of the currency color,
                // while the icon still follows the currency type.
                Color color = enabled ? _currencies.ToColor(currencyType) : _customColors.RedModStat;

                if (_icon != null)
                {
                    _icon.sprite = _currencies.ToSprite(currencyType);
                }

                if (_backing != null)
                {
                    _backing.color = color;
                }
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
